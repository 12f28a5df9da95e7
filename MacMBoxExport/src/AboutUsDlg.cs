using Foundation;
using AppKit;
using System;
namespace MacMBoxExport
{
	[Register ("AboutUsDlg")]
	public partial class AboutUsDlg : NSViewController
	{
		private NSViewController _presentor;
		public NSViewController Presentor
		{
			get { return _presentor; }

			set { _presentor = value; }
		}

		#region Constructors
		/// <summary>
		/// This is the runtime constructor, used when the controller is instantiated from its nib.
		/// </summary>
		public AboutUsDlg (IntPtr handle) : base (handle)
		{

		}

		public override void ViewWillAppear() {
			base.ViewWillAppear();

			// Everything runs in one try block, so an exception, such as a missing window while
			// hiding the close button, skips the remaining assignments and is swallowed.
			try
			{
				ProdNameLabelText.StringValue = ConstantsDll.PRODUCTNAMEFORIMAGE1;
				if (ConstantsDll.iBKModeG == 2)
				{
					ProdNameLabelText.TextColor = NSColor.White;
				}
				View.Window.StandardWindowButton (NSWindowButton.CloseButton).Hidden=true;
	
				// The type "1" and any unmatched value leave the demo name; "2", "3" and "4" pick
				// their edition names.
				string prodName = ConstantsDll.PRODUCTNAMEDEMO;
	
				if (ConstantsDll.strProdTypeG == "1")
				{
					prodName = ConstantsDll.PRODUCTNAMEDEMO;
				}
				if (ConstantsDll.strProdTypeG == "2")
				{
					prodName = ConstantsDll.STANDARD_PRODUCTNAME ;
				}
	
				if (ConstantsDll.strProdTypeG == "3")
				{
					prodName = ConstantsDll.PRO_PRODUCTNAME;
				}
	
				if (ConstantsDll.strProdTypeG == "4")
				{
					prodName = ConstantsDll.MGR_PRODUCTNAME;
				}
				Text3.StringValue =  prodName;
	
				Text2.StringValue = ConstantsDll.ABOUTUS_COPYRIGHT;
				Website.Title = ConstantsDll.ABOUTUS_WEBSITE;
				Support.Title = ConstantsDll.ABOUTUS_SUPPORT;
				Sales.Title = ConstantsDll.ABOUTUS_SALES;

			}
			catch{}
}



		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			// Takes the size from the nib's view so the presentation keeps the designed size.
			PreferredContentSize = View.Frame.Size;


		}


		public override void ViewWillDisappear()
		{
			base.ViewWillDisappear();
		}


		#endregion

		[Action("AboutBoxURL1:")]
		void AboutBoxURL1(Foundation.NSObject sender)
		{
			try
			{
			// UseShellExecute lets the system open the URL with its default handler instead of
			// running it as a program; each action logs failures under its own tag.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ConstantsDll.WEBSITEURL) { UseShellExecute = true });
			}
			catch(Exception e)
			{
				string requiredString = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" "+requiredString+ " in AUD.001 func");
			}


		}
		[Action("AboutBoxURL2:")]
		void AboutBoxURL2(Foundation.NSObject sender)
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ConstantsDll.SUPPORTURL) { UseShellExecute = true });
			}
			catch(Exception e)
			{
				string requiredString = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" "+requiredString+ " in AUD.003 func");
			}

		}
		[Action("AboutBoxURL3:")]
		void AboutBoxURL3(Foundation.NSObject sender)
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(ConstantsDll.BUYURL) { UseShellExecute = true });
			}
			catch(Exception e)
			{
				string requiredString = String.Format("{0} exception caught", e);
				Log.WriteErrorLog(" "+requiredString+ " in AUD.002 func");
			}

		}

		[Action("OkButtonClick:")]
		void OkButtonClick(Foundation.NSObject sender)
		{

			// Presentor must be set before this button is used.
			Presentor.DismissViewController(this);
		}


	}
}
