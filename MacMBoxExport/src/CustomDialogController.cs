/*
 * Shows a dialog whose button action dismisses the dialog through the view controller stored in
 * Presentor.
 */
using AppKit;
using Foundation;
using System;

namespace MacMBoxExport
{
	[Register("CustomDialogController")]
	public class CustomDialogController : NSViewController
	{
        NSViewController _presentor;
         
        public CustomDialogController(IntPtr handle) : base(handle)
		{			
		}

        public NSViewController Presentor
        {
            get { return _presentor; }
            set { _presentor = value; }
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
        }


        [Action("ButtonClick:")]
        void ButtonClick(NSObject sender) 
        {
            // Presentor must be set by whoever presents this dialog before the button is clicked;
            // a null Presentor makes this call throw.
            Presentor.DismissViewController(this);
        }
		
		void ReleaseDesignerOutlets()
		{
		}
	}
}
