/*
 * A tree of checkable entries, each with a file label and a state; SetStateToChildren pushes one
 * state down to every descendant.
 */
using System.Collections.Generic;
using Foundation;

namespace MacMBoxExport
{
	public class Tab2Table:NSObject
	{
	
	public	List<Tab2Table> Tab2TableList = new List<Tab2Table> ();
		public string Files {get;set;}="";
		public bool State { get; set; }=true;

		public Tab2Table ()
		{

		}

			
		public Tab2Table Parent { get; }
				public bool IsItemGroup {
					get { return Tab2TableList.Count > 0; }
				}

		/// <summary>
		/// Only this constructor sets Parent; the others leave it null.
		/// </summary>
		public Tab2Table (Tab2Table parent)
		{
			this.Parent = parent;
		}
		public Tab2Table (string title)
		{
            Files = title;
		}
		public void SetStateToChildren (bool state)
				{
					State = state;
					if (IsItemGroup) {
						foreach (var node in Tab2TableList) {
							node.SetStateToChildren (state);
						}
					}
				}
	}
}
