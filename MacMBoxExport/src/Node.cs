/*
 * A tree node for folder-like items: each Node carries a name, a full path, ids, flags and a list
 * of child Nodes. The long constructor fills the fields but neither Parent nor the child list, so
 * callers link the tree themselves.
 */
using System.Collections.Generic;

using Foundation;

namespace MacMBoxExport
{
	public class Node:NSObject
	{
		public Node Parent;
			public string Name {get;set;}
			public string FullName{get;set;}
			public int itemFlag {get;set;}
			public long Fid {get;set;}
			public long Pid {get;set;}
			public int State{get;set;}
			public bool FileIndex  {get;set;}
			public string RootName {get;set;}
			public string SubDir {get;set;}
			public int GFlag {get;set;}
			public string StrFlag {get;set;}
			public IList<Node> leaf = new List<Node>();
			
			public Node()
			{}
			
		/// <summary>
		/// NodeList returns and replaces the same list as leaf, so a change through either one is
		/// seen by both.
		/// </summary>
		public IList<Node> NodeList
		{
			get { return leaf; }
			set{leaf = value;}
		}

		public bool HasChildren
		{
			get { return leaf.Count > 0; }
		}
		public Node (string fldname, string FullAddr, string root,long fldid, long fldpid , int flag,bool index,string subDir,int GTakeFlag,string strFlag  )
		{
			Name = fldname;
			Fid = fldid;
			Pid = fldpid;
			FullName=FullAddr;
			itemFlag=flag;
			FileIndex=index;
			RootName = root;
			SubDir = subDir;
			GFlag = GTakeFlag;
			StrFlag = strFlag;
		}
		

		/// <summary>
		/// Name must be set first, because the parameterless constructor leaves it null.
		/// </summary>
		public override string ToString ()
		{
			return Name.ToString ();
		}
		
	}
}
