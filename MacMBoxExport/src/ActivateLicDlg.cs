/*
 * Runs a licence activation dialog with two routes, online and offline, and both drive an external
 * helper program (ConstantsDll.efl) through its command-line arguments, reading its exit code and
 * standard output. For the online route, ApplyButtonClick compares the upper-cased licence key
 * against GetEncryptedEmail of the email under three hash codes, runs the helper with mode "1",
 * and then records the licence through ActivateLic. The offline route first grows the window to
 * reveal a hidden panel, then uses mode "5" to produce a request code and mode "6" to install the
 * activation code the user pastes. VerifyOfflineLicence uses mode "7" to check a stored offline
 * licence and can be called without a dialog instance. Results pass between steps through shared
 * ConstantsDll globals (email, key, product type, last helper output), and growing and shrinking
 * the window rely on the recorded offsets _grownBy and _shiftedUpBy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;
using Foundation;

namespace MacMBoxExport
{
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name, so a storyboard or nib can
    /// create it by name through the IntPtr constructor.
    /// </summary>
    [Register ("ActivateLicDlg")]
	public class ActivateLicDlg : NSViewController
	{
		/// <summary>
		/// Controller that presented this dialog; OKButtonClick asks it to dismiss the dialog, so
		/// presenting code must set Presentor first.
		/// </summary>
		NSViewController _presentor;
		/// <summary>
		/// Created in ViewWillAppear and used for the online key checks and ActivateLic; the
		/// offline methods use Constants.class1Obj instead.
		/// </summary>
		MacMBoxExport.MailExporter class1Obj;
		string strConfigBasePath;
		string CONFIGFILEPATH;
		string CONFIGFILENAMEWITHPATH;
		public NSViewController Presentor {
			get { return _presentor; }
			set { _presentor = value; }
		}
		#region Constructors

		// Called when created from unmanaged code
		public ActivateLicDlg (IntPtr handle) : base (handle)
		{
		}

		#endregion

		/// <summary>
		/// Outlets are connected when the nib loads and are null until then; ReleaseDesignerOutlets
		/// disposes them.
		/// </summary>
		[Outlet]
		AppKit.NSTextField EmailText { get; set; }

		[Outlet]
		AppKit.NSTextField LicText { get; set; }

		[Outlet]
		AppKit.NSTextField ProdNameLabelText { get; set; }

		public override void AwakeFromNib ()
		{
			// The base call comes first so the outlets are connected before ProdNameLabelText is
			// touched.
			base.AwakeFromNib();
			try {

				// A shared mode flag equal to 2 turns the product caption white; SetRequestArea
				// checks the same flag to colour the request code.
				if (ConstantsDll.iBKModeG == 2) {
					ProdNameLabelText.TextColor = NSColor.White;
				}
			} catch (System.Exception ex) {
			}
		}

        public override void ViewWillAppear()
        {
			base.ViewWillAppear();
			// Any failure here is logged and swallowed, so the dialog still appears even when the
			// config read or the offline UI fails.
			try {
				this.ProdNameLabelText.StringValue = ConstantsDll.PRODUCTNAMEFORIMAGE1;

				// Hides the green zoom button so the window cannot be maximised; LockWindowSize
				// later also removes the resize style.
				View.Window.StandardWindowButton (NSWindowButton.Zoom).Hidden = true;
				try {
					// A fresh MailExporter is made on every appearance, so its config entry is
					// re-read each time the dialog is shown.
					class1Obj = new MailExporter (); 
				} catch (System.Exception ex) {
					var exMessage1 = String.Format ("{0} exception caught", (object)ex);
					LogDll.WriteErrorLog (" " + exMessage1 + " in VC.VWA04512");
				}
				class1Obj.ReadEntryFromConfigFile ();
				// ViewWillAppear can run more than once, but BuildOfflineUi guards itself and
				// builds the controls only on the first call.
				BuildOfflineUi();
			} catch (System.Exception ex) {
				var exMessage1 = String.Format ("{0} exception caught", (object)ex);
				Log.WriteErrorLog (" " + exMessage1 + " in ALD.VWA01");
			}
		}

		#region Button

		/// <summary>
		/// Occurs when hide act button.
		/// </summary>
		public EventHandler HideActButton;
		/// <summary>
		/// Raises the hide act button event.
		/// </summary>
		internal void RaiseHideActButton ()
		{
			// Copying the delegate to a local first means that if the last subscriber detaches
			// between the null check and the call, no null invoke can happen.
			var handler = this.HideActButton;
			if (handler != null)
				handler (this, EventArgs.Empty);
		}
		#endregion
		public override void ViewDidLoad () {
			base.ViewDidLoad ();

   			// Makes the presented dialog take its designed size; GrowWindow and ShrinkWindow later
   			// add to or subtract from this value.
   			PreferredContentSize  = View.Frame.Size;
        }

		[Action ("ApplyButtonClick:")]
		void ApplyButtonClick (Foundation.NSObject sender) 
		{
			// The key is checked against three hash codes in order: a match on HASHCODE1 gives
			// product type 2 ("_Standard"), HASHCODE2 gives 3 and HASHCODE3 gives 4 (both "_Pro").
			// No match shows a generic error.
			try {
                // Email may have come from Auto-Fill via pasteboard (typed autofill
                // bypasses the email validation). Trim and strip any embedded whitespace
                // / non-ASCII so the activation server sees a clean value.
                string strEmail = Regex.Replace(EmailText.StringValue ?? string.Empty, @"\s+", "");
                // The regex has already removed every whitespace character, so after it Trim has
                // nothing left to strip; both steps leave only a non-empty value to check.
                strEmail = strEmail.Trim();
				// An empty email stops the process before any key check or helper run.
				if (strEmail.Length <= 0) {
                    NSAlert alert10 = new NSAlert() {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "Email id is missing. Please enter Email id."
                    };
                    using (alert10) {
                        var result1 = alert10.RunModal();
                    }
                    return;
				}
				
                string trimmedUuid = Regex.Replace(LicText.StringValue ?? string.Empty, @"\s+", "");
                trimmedUuid = trimmedUuid.Trim();
				// An empty key is rejected the same way. A key made only of spaces also ends up
				// empty after the whitespace strip.
				if (trimmedUuid.Length <= 0) {
                    NSAlert alert11 = new NSAlert() {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "License key is missing. Please enter License key."
                    };
                    using (alert11) {
                        var result1 = alert11.RunModal();
                    }
                    return;
                }
                
				// These globals are what RunOfflineRequest reads, so they must be set before the
				// offline branch runs.
				ConstantsDll.strEmailG=strEmail;
				ConstantsDll.strLicG=trimmedUuid;

				// ---- Offline route -------------------------------
				if (OfflineSelected) {
					// RunOfflineRequest returns 1 only when the key matches neither HASHCODE1 nor
					// HASHCODE2. On a helper failure it returns 2 after showing its own alert, and
					// on success it returns 0, so only result 1 needs this alert.
					if (RunOfflineRequest () == 1) {
						NSAlert alert12 = new NSAlert () {
							AlertStyle = NSAlertStyle.Warning,
							Icon = NSImage.ImageNamed (NSImageName.Caution),
							InformativeText = ConstantsDll.TENTHREEEIGHT,
							MessageText = "Activation failed",
						};
						using (alert12) {
							var result1 = alert12.RunModal ();
						}
					}
					return;
				}

				// Keys are compared in upper case, so a key typed in lower case still matches the
				// value from GetEncryptedEmail.
				string spassword=trimmedUuid.ToUpper();				
                int exitCode = 1;
				string strEncrptdEmail = class1Obj.GetEncryptedEmail (strEmail, ConstantsDll.HASHCODE1);
				if (strEncrptdEmail == spassword) {
					string output = "1";
                    // This first branch has no local try; if the helper fails to start, the outer
                    // catch logs it under "Apply1" and no alert is shown.
                    System.Diagnostics.ProcessStartInfo processstartinfo_0 = new System.Diagnostics.ProcessStartInfo();
					processstartinfo_0.CreateNoWindow = false;
					processstartinfo_0.UseShellExecute = false;
					processstartinfo_0.FileName = ConstantsDll.efl;
                    processstartinfo_0.WindowStyle = ProcessWindowStyle.Hidden; // ProcessWindowStyle.Hidden
                    processstartinfo_0.RedirectStandardOutput = true;

					string MacID = "1";
                    MacID = MacID + " " + Quote (strEmail) + " " + strEncrptdEmail + " " + ConstantsDll.PRODUCTNAMEDIR + "_Standard";
					processstartinfo_0.Arguments = MacID;
                    using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(processstartinfo_0))
                    {
                        // Standard output is read to the end before WaitForExit, so a helper that
                        // fills the pipe buffer cannot block while this side waits for it to exit.
                        output = process.StandardOutput.ReadToEnd();
                        output = output.Trim();
                        process.WaitForExit();
                        exitCode = process.ExitCode;
					}
                    // The trimmed helper output is kept in the shared NINE25 global for other code
                    // to read.
                    ConstantsDll.NINE25 = output = output.Trim();

                    // Decode what msapp returned, so a failure says what went wrong.
                    bool activated = exitCode == 0 || exitCode == 4 || exitCode == 6;
					if (!activated) {
						string reason1 = ConstantsDll.TenTwo;
						switch (exitCode) {
							case 2: reason1 = ConstantsDll.TwoFive;  break;
							case 3: reason1 = ConstantsDll.TwoSix;   break;
							case 5: reason1 = ConstantsDll.TwoSeven; break;
						}
						NSAlert alertFailed1 = new NSAlert () {
							AlertStyle = NSAlertStyle.Warning,
							Icon = NSImage.ImageNamed (NSImageName.Caution),
							InformativeText = reason1,
							MessageText = "Activation failed",
						};
						alertFailed1.RunModal ();
						return;
					}
					// ActivateLic records the licence with product type 2. The final 0 differs
					// from the 1 that the offline install passes, and a false result ends the
					// method without any alert here.
					bool activatedOk = class1Obj.ActivateLic (2, strEmail, strEncrptdEmail, 0);
					if (!activatedOk)
						return;
					NSAlert alert13 = new NSAlert () {
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = ConstantsDll.TwoThree,
						MessageText = ConstantsDll.TwoFour,
                        Icon = NSImage.ImageNamed(NSImageName.ApplicationIcon),
					};
					alert13.RunModal ();
                    // On success, subscribers are told to hide the activate button, the product
                    // type global is set, and the dialog dismisses itself.
                    this.RaiseHideActButton ();
                    ConstantsDll.strProdTypeG="2";
                    DismissViewController(this);
					return;
                }
                // Reached only when the HASHCODE1 comparison failed; the same pattern repeats with
                // HASHCODE2 and product type 3.
                string strEncrptdEmail2 = class1Obj.GetEncryptedEmail(strEmail, ConstantsDll.HASHCODE2);
                if (strEncrptdEmail2 == spassword)
                {
                    int exitCode2 = 1;
					string output = "1";
                    try
                    {
                        // Unlike the first branch, a start failure here is caught locally, logged
                        // and ends the click without an alert.
                        ProcessStartInfo processstartinfo_1 = new ProcessStartInfo();
                        processstartinfo_1.CreateNoWindow = false;
                        processstartinfo_1.UseShellExecute = false;
                        processstartinfo_1.WindowStyle = ProcessWindowStyle.Hidden;
                        processstartinfo_1.RedirectStandardOutput = true;

                        processstartinfo_1.FileName = ConstantsDll.efl;
						bool gotFileName = File.Exists (processstartinfo_1.FileName);
                        string MacID = "1";
                        // This edition passes the "_Pro" suffix to the helper.
                        MacID = MacID + " " + Quote (strEmail) + " " + strEncrptdEmail2 + "  " + ConstantsDll.PRODUCTNAMEDIR + "_Pro";
                        processstartinfo_1.Arguments = MacID;
					
                        using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(processstartinfo_1))
                        {
                            output = process.StandardOutput.ReadToEnd();
                            output = output.Trim();
                            process.WaitForExit();
                            exitCode2 = process.ExitCode;
                        }
                    }
                    catch (System.Exception ex1)
                    {
                        var exMessage1 = String.Format("{0} exception caught", (object)ex1);
                        LogDll.WriteErrorLog(" " + exMessage1 + " in ALDLG.ABC.001004");
                        return;
                    }
                    ConstantsDll.NINE25 = output = output.Trim();

                    // Decode what msapp returned, so a failure says what went wrong.
                    bool activated = exitCode2 == 0 || exitCode2 == 4 || exitCode2 == 6;
					if (!activated) {
						string reason2 = ConstantsDll.TenTwo;
						switch (exitCode2) {
							case 2: reason2 = ConstantsDll.TwoFive;  break;
							case 3: reason2 = ConstantsDll.TwoSix;   break;
							case 5: reason2 = ConstantsDll.TwoSeven; break;
						}
						NSAlert alertFailed2 = new NSAlert () {
							AlertStyle = NSAlertStyle.Warning,
							Icon = NSImage.ImageNamed (NSImageName.Caution),
							InformativeText = reason2,
							MessageText = "Activation failed",
						};
						alertFailed2.RunModal ();
						return;
					}
					// A successful Pro activation is recorded as product type 3.
					bool activatedOk = class1Obj.ActivateLic (3, strEmail, strEncrptdEmail2, 0);
					if (!activatedOk)
						return;
					NSAlert alert14 = new NSAlert () {
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = ConstantsDll.TwoThree,
						MessageText = ConstantsDll.TwoFour,
                        Icon = NSImage.ImageNamed(NSImageName.ApplicationIcon),
					};
					alert14.RunModal ();
                    this.RaiseHideActButton ();
                    // Later code reads this global to learn which edition is active.
                    ConstantsDll.strProdTypeG="3";
                    DismissViewController(this);
                    return;
                        
                }
                // Last key check, with HASHCODE3; a match activates product type 4 with the same
                // "_Pro" argument as the HASHCODE2 branch.
                string strEncrptdEmail3 = class1Obj.GetEncryptedEmail(strEmail, ConstantsDll.HASHCODE3);
                if (strEncrptdEmail3 == spassword)
                {
                    int exitCode3 = 1;
					string output = "1";
                    try
                    {
                        ProcessStartInfo processstartinfo_2 = new ProcessStartInfo();
                        processstartinfo_2.CreateNoWindow = false;
                        processstartinfo_2.UseShellExecute = false;
                        processstartinfo_2.WindowStyle = ProcessWindowStyle.Hidden;
                        processstartinfo_2.RedirectStandardOutput = true;

                        processstartinfo_2.FileName = ConstantsDll.efl;
						bool gotFileName1 = File.Exists (processstartinfo_2.FileName);
						string MacID2 = "1";
                        // The arguments have the same layout as the HASHCODE2 branch but carry the
                        // HASHCODE3 value as the key.
                        MacID2 = MacID2 + " " + Quote (strEmail) + " " + strEncrptdEmail3 + "  " + ConstantsDll.PRODUCTNAMEDIR + "_Pro";
                        processstartinfo_2.Arguments = MacID2;

                        using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(processstartinfo_2))
                        {
                            output = process.StandardOutput.ReadToEnd();
                            output = output.Trim();
                            process.WaitForExit();
                            exitCode3 = process.ExitCode;
                        }
                    }
                    catch (System.Exception ex1)
                    {
                        var exMessage1 = String.Format("{0} exception caught", (object)ex1);
                        LogDll.WriteErrorLog(" " + exMessage1 + " in ALDLG.ABC.001004");
                        return;
                    }
                    ConstantsDll.NINE25 = output = output.Trim();

                    // Decode what msapp returned, so a failure says what went wrong.
                    bool activated = exitCode3 == 0 || exitCode3 == 4 || exitCode3 == 6;
					if (!activated) {
						string reason3 = ConstantsDll.TenTwo;
						switch (exitCode3) {
							case 2: reason3 = ConstantsDll.TwoFive;  break;
							case 3: reason3 = ConstantsDll.TwoSix;   break;
							case 5: reason3 = ConstantsDll.TwoSeven; break;
						}
						NSAlert alertFailed3 = new NSAlert () {
							AlertStyle = NSAlertStyle.Warning,
							Icon = NSImage.ImageNamed (NSImageName.Caution),
							InformativeText = reason3,
							MessageText = "Activation failed",
						};
						alertFailed3.RunModal ();
						return;
					}
					// Product type 4 is recorded for this third hash code.
					bool activatedOk = class1Obj.ActivateLic (4, strEmail, strEncrptdEmail3, 0);
					if (!activatedOk)
						return;
					NSAlert alert15 = new NSAlert () {
						AlertStyle = NSAlertStyle.Informational,
						InformativeText = ConstantsDll.TwoThree,
						MessageText = ConstantsDll.TwoFour,
                        Icon = NSImage.ImageNamed(NSImageName.ApplicationIcon),
					};
					alert15.RunModal ();
                    this.RaiseHideActButton ();
                    // Unlike the other two branches, no explicit return follows, since nothing
                    // comes after this if/else.
                    ConstantsDll.strProdTypeG="4";
                    DismissViewController(this);
                }
				else
                {
                    // No hash code produced the entered key, so the email and key pair is rejected
                    // without running the helper.
                    NSAlert alert16 = new NSAlert()
                    {
                        AlertStyle = NSAlertStyle.Warning,
                        Icon = NSImage.ImageNamed(NSImageName.Caution),
                        MessageText = "Error",
                        InformativeText = "Wrong Email id or License key. Please enter the correct details."
                    };
					alert16.RunModal();
				}
			} catch (System.Exception ex) {
                // Catches any failure in the online flow, including a helper that failed to start
                // in the first branch, and only logs it.
                var exMessage1 = String.Format("{0} exception caught", (object)ex);
                Log.WriteErrorLog (" " + exMessage1 + " in ActivateLicDlg.Apply1");
			}
		}

		[Action ("OKButtonClick:")]
		void OKButtonClick (Foundation.NSObject sender) 
		{
			// Throws if Presentor was never assigned, because the dismissal goes through the
			// presenting controller rather than through this dialog.
			Presentor.DismissViewController (this);
		}

		void ReleaseDesignerOutlets ()
		{
            // Each outlet is disposed and nulled, so that a second call does nothing.
            if (EmailText != null) {
                EmailText.Dispose ();
                EmailText = null;
            }
            if (LicText != null) {
                LicText.Dispose ();
                LicText = null;
            }
            if (ProdNameLabelText != null) {
                ProdNameLabelText.Dispose ();
                ProdNameLabelText = null;
            }
        }

        // ==================================================================
        //  OFFLINE ACTIVATION
        // ==================================================================

        // height of the controls added when the window is grown
        private static int PanelHeight {
            get {
                // The total is 148 + 165 = 313pt. The top-down layout in PlacePanelInFreeBand uses
                // 21+84+37+24+104+37 = 307pt of it, leaving 6pt below the Activate button.
                int h = 148;     // two stacked text boxes with a caption above each
                h += 165;        // caption, text box, button with clear margins
                return h;
            }
        }

        // Tall text boxes. The codes do not fit on a single line.
        private const int RequestBoxHeight = 80;
        /// <summary>
        /// The taller paste box leaves room for an activation code that wraps over several lines.
        /// </summary>
        private const int InstallBoxHeight = 100;
        private const int LabelHeight = 17;
        private const int ButtonHeight = 33;
        /// <summary>
        /// Copy and Activate share this size and are right-aligned in the panel.
        /// </summary>
        private const int ButtonWidth = 69;

        private const bool ShowInstallSection = true;

        /// <summary>True when the offline choice is selected.</summary>
        internal bool OfflineSelected {
            // False until BuildOfflineUi has created the radio, so ApplyButtonClick takes the
            // online route if the offline UI was never built.
            get { return _offlineRadio != null
                    && _offlineRadio.State == NSCellStateValue.On; }
        }

        private NSButton _onlineRadio;
        private NSButton _offlineRadio;
        private NSView _offlinePanel;
        private NSTextView _requestView;
        private NSTextView _codeView;
        private NSScrollView _requestScroll;
        private NSScrollView _codeScroll;
        private NSButton _copyButton;
        private NSButton _helpButton;
        private NSButton _installButton;
        private NSTextField _stepOneLabel;
        private NSTextField _stepTwoLabel;
        /// <summary>
        /// Set before the build is attempted, so a build that throws is not retried on the next
        /// ViewWillAppear.
        /// </summary>
        private bool _offlineUiBuilt;
        /// <summary>
        /// Tracks whether GrowWindow's extra height is currently applied; ActivationModeChanged
        /// uses it to grow or shrink only once per switch.
        /// </summary>
        private bool _windowGrown;
        /// <summary>
        /// The height GrowWindow added, which ShrinkWindow takes away again.
        /// </summary>
        private nfloat _grownBy;
        // How far the window was moved up when it was grown, so that hiding the
        // panel again can put it back where it was.
        private nfloat _shiftedUpBy;

        // where the request code goes until there is one
        private const string RequestPlaceholder =
            "The request code will appear here when you press Apply.";

        // --------------------------------------------------------------
        //  Builds the online / offline selector and the panel of controls
        //  for offline activation.
        // --------------------------------------------------------------
        internal void BuildOfflineUi ()
        {
            // The guard keeps repeated appearances from adding a second set of radios and panel.
            if (_offlineUiBuilt)
                return;
            _offlineUiBuilt = true;

            try {
                // The radios go into the same superview as the email field so they share its
                // coordinate space; the panel itself is added to View.
                NSView host = EmailText != null ? EmailText.Superview : View;
                if (host == null)
                    return;

                nfloat left = 18;
                // In AppKit's default bottom-up coordinates, this places the radio row 25pt above
                // the top edge of the email field.
                nfloat topRow = EmailText.Frame.Y + EmailText.Frame.Height + 25;

                // The two choices, above the Email / Licence key fields.
                _onlineRadio = MakeRadio ("Online activation",
                    new CGRect (left, topRow, 150, 18));
                _offlineRadio = MakeRadio ("Offline activation",
                    new CGRect (left + 160, topRow, 160, 18));
                // Online is the starting mode, so the panel stays hidden and the window keeps its
                // designed size.
                _onlineRadio.State = NSCellStateValue.On;

                host.AddSubview (_onlineRadio);
                host.AddSubview (_offlineRadio);

                // Everything offline-related sits together in one panel.
                BuildOfflinePanel ();

                // Pin the original controls to the window's top or bottom edge.
                PinControlsForGrowth ();

                // LockWindowSize runs last, so the window's size changes only through GrowWindow
                // and ShrinkWindow.
                LockWindowSize ();
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.BuildOfflineUi", ex));
            }
        }

        /// <summary>
        /// Removes the Resizable style bit, so the user cannot resize the dialog.
        /// </summary>
        private void LockWindowSize ()
        {
            try {
                NSWindow window = View.Window;
                if (window == null)
                    return;
                // Only the Resizable bit is cleared; the other style bits, such as close and
                // title, stay as they were.
                window.StyleMask &= ~NSWindowStyle.Resizable;
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.LockWindowSize", ex));
            }
        }

        /// <summary>
        /// Keeps each original control at a fixed distance from one edge when the
        /// window grows: controls whose top is within 20pt of the bottom stay with
        /// the bottom, all others stay with the top.
        /// </summary>
        private void PinControlsForGrowth ()
        {
            try {
                // Only View's direct subviews are pinned, and the offline panel is skipped because
                // PlacePanelInFreeBand positions it explicitly.
                foreach (NSView sub in View.Subviews) {
                    if (sub == _offlinePanel)
                        continue;

                    // The vertical resizing flags are cleared first, so each control ends up with
                    // exactly one flexible vertical margin.
                    NSViewResizingMask mask = sub.AutoresizingMask & ~(
                        NSViewResizingMask.HeightSizable |
                        NSViewResizingMask.MinYMargin |
                        NSViewResizingMask.MaxYMargin);

                    // For example, a button at y=8 with height 12 has its top at 20 and stays with
                    // the bottom edge. A field at y=10 with height 21 has its top at 31 and moves
                    // with the top edge.
                    bool sitsAtBottom = sub.Frame.Y + sub.Frame.Height <= 20;
                    mask |= sitsAtBottom
                        ? NSViewResizingMask.MaxYMargin      // keep a bottom margin
                        : NSViewResizingMask.MinYMargin;     // keep a top margin

                    sub.AutoresizingMask = mask;
                }
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.PinControlsForGrowth",
                    ex));
            }
        }

        private NSButton MakeRadio (string title, CGRect frame)
        {
            NSButton b = new NSButton (frame);
            b.Title = title;
            // NotSizable keeps the radio fixed in size and position relative to the bottom-left
            // corner when the window grows.
            b.AutoresizingMask = NSViewResizingMask.NotSizable;
            b.SetButtonType (NSButtonType.Radio);
            // Both radios call the same handler, which re-reads OfflineSelected rather than
            // relying on which button fired.
            b.Activated += (s, e) => ActivationModeChanged ();
            return b;
        }

        private void BuildOfflinePanel ()
        {
            // The 10x10 frame only lets the view exist; PlacePanelInFreeBand gives the panel its
            // real frame once the window has grown.
            _offlinePanel = new NSView (new CGRect (0, 0, 10, 10));
            // The panel stays hidden until offline mode is chosen, and ActivationModeChanged keeps
            // its visibility in step with the radios.
            _offlinePanel.Hidden = true;
            _offlinePanel.AutoresizingMask = NSViewResizingMask.NotSizable;

            _stepOneLabel = MakeLabel ("1. Use this request code to get activation code:");
            _helpButton = MakeHelpButton ();
            // The request box is read-only; the user copies from it but cannot type into it.
            _requestView = MakeTextView (false, RequestBoxHeight);
            _copyButton = MakeButton ("Copy", CopyRequestClicked);

            _stepTwoLabel = MakeLabel ("2. Paste the activation code you received:");
            // The activation code box is editable so the user can paste the code into it.
            _codeView = MakeTextView (true, InstallBoxHeight);
            _installButton = MakeButton ("Activate", InstallClicked);

            // Each text view is placed inside its own scroll view, and these scroll views, not the
            // bare text views, are what get added to the panel and laid out.
            _requestScroll = WrapInScroll (_requestView, RequestBoxHeight);
            _codeScroll = WrapInScroll (_codeView, InstallBoxHeight);

            _offlinePanel.AddSubview (_stepOneLabel);
            _offlinePanel.AddSubview (_helpButton);
            _offlinePanel.AddSubview (_requestScroll);
            _offlinePanel.AddSubview (_copyButton);

            _offlinePanel.AddSubview (_stepTwoLabel);
            _offlinePanel.AddSubview (_codeScroll);
            _offlinePanel.AddSubview (_installButton);

            // Called after the copy button exists, so Copy starts disabled and the request area
            // shows the placeholder text in the disabled colour.
            SetRequestArea (false, RequestPlaceholder);

            View.AddSubview (_offlinePanel);
        }

        /// <summary>
        /// A caption above each box.
        /// </summary>
        private NSTextField MakeLabel (string text)
        {
            // The 380pt width holds only until PlacePanelInFreeBand sets the final frame.
            NSTextField label = new NSTextField (new CGRect (0, 0, 380, LabelHeight));
            label.StringValue = text;
            label.Editable = false;
            label.Bordered = false;
            label.Selectable = false;
            label.DrawsBackground = false;
            // Makes a borderless, non-editable, non-selectable field with no background, so it
            // draws as plain caption text.
            label.Font = NSFont.SystemFontOfSize (13);
            label.TextColor = NSColor.Label;
            label.AutoresizingMask = NSViewResizingMask.NotSizable;
            return label;
        }

        /// <summary>
        /// A selectable text view in a fixed-pitch font, so the request code can be
        /// copied out of it and the activation code can be pasted into it.
        /// </summary>
        private NSTextView MakeTextView (bool editable, int height = 46)
        {
            // The 380 width and the default height of 46 apply only when a caller gives no height;
            // both callers pass their box height.
            NSTextView tv = new NSTextView (new CGRect (0, 0, 380, height));
            tv.Editable = editable;
            tv.Selectable = true;
            tv.Font = NSFont.UserFixedPitchFontOfSize (10);
            // With horizontal resizing off, a long code wraps at the box width instead of running
            // off to the right.
            tv.HorizontallyResizable = false;
            return tv;
        }

        private NSScrollView WrapInScroll (NSTextView tv, int height = 46)
        {
            NSScrollView sv = new NSScrollView (new CGRect (0, 0, 380, height));
            sv.HasVerticalScroller = true;
            // Only a vertical scroller is provided, which matches the wrapping text view.
            sv.HasHorizontalScroller = false;
            sv.BorderType = NSBorderType.BezelBorder;
            sv.DocumentView = tv;
            sv.AutoresizingMask = NSViewResizingMask.NotSizable;
            return sv;
        }

        // A small "?" button that opens the explanation.
        private NSButton MakeHelpButton ()
        {
            NSButton b = new NSButton (new CGRect (0, 0, 22, 22));
            b.Title = "?";
            b.BezelStyle = NSBezelStyle.Circular;
            b.AutoresizingMask = NSViewResizingMask.NotSizable;
            b.ToolTip = "How offline activation works";
            b.SetButtonType (NSButtonType.MomentaryPushIn);
            // The glyph styling runs after the title is set, because it reads the cell's existing
            // title to build the coloured version.
            ApplyRedHelpGlyph (b);
            b.Activated += (s, e) => HelpClicked ();
            return b;
        }

        /// <summary>
        /// Draws the help button's question mark in bold red, centred.
        /// </summary>
        private void ApplyRedHelpGlyph (NSButton button)
        {
            try {
                button.Alignment = NSTextAlignment.Center;
                button.Font = NSFont.BoldSystemFontOfSize (13);

                // An empty title leaves the button unstyled rather than applying a colour over a
                // zero-length range.
                string glyph = button.Cell.Title;
                if (string.IsNullOrEmpty (glyph))
                    return;

                NSMutableAttributedString blued = new NSMutableAttributedString (glyph);
                blued.AddAttribute (
                    NSStringAttributeKey.ForegroundColor,
                    NSColor.Red,
                    new NSRange (0, glyph.Length));
                // Setting the attributed title replaces the plain title, so the red colour and the
                // centring take effect together.
                button.Cell.AttributedTitle = blued;
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.ApplyRedHelpGlyph", ex));
            }
        }

        private void HelpClicked ()
        {
            try {
                // The explanation is shown as an informational modal alert with the application
                // icon.
                Warn (
                    "How offline activation works",
"If online activation is not working or this computer has no internet connection, product cannot be activated.\n\n 1. Fill the required details and press \"Apply\" button. A activation request code appears below.\n2. Open activation page using url \"https://activation.example/offline.php\" on any computer, phone or tablet that has internet. \n 3. Paste the request code there and click \"Generate activation code\" button.\n4. You will receive an activation code. Bring the activation code to this computer and paste it.\n5. Click on \"Install\" button to finish activating.\n\nThe request code is only valid for this computer, and only for a few days. If it stops working, press Apply again to get a new one.",
                    NSAlertStyle.Informational);
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.HelpClicked", ex));
            }
        }

        private NSButton MakeButton (string title, Action handler)
        {
            NSButton b = new NSButton (new CGRect (0, 0, ButtonWidth, ButtonHeight));
            b.Title = title;
            b.BezelStyle = NSBezelStyle.RegularSquare;
            b.AutoresizingMask = NSViewResizingMask.NotSizable;
            b.SetButtonType (NSButtonType.MomentaryPushIn);
            // The lambda drops the sender and event arguments, so each button's handler runs with
            // no parameters.
            b.Activated += (s, e) => handler ();
            return b;
        }

        // --------------------------------------------------------------
        //  Switching between online and offline activation
        // --------------------------------------------------------------
        private void ActivationModeChanged()
        {
            try {
                // The offline flag is read after the radio state has changed, so it reflects the
                // button just clicked.
                bool offline = OfflineSelected;

                // Switching to offline grows the window only if it is not grown already, and
                // switching back shrinks it only if it is grown; clicking the same radio twice
                // changes nothing.
                if (offline && !_windowGrown) {
                    GrowWindow();
                } else if (!offline && _windowGrown) {
                    ShrinkWindow();
                }

                // The panel is shown after the window has grown, so it never appears in a window
                // too small to hold it.
                if (_offlinePanel != null)
                    _offlinePanel.Hidden = !offline;
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.ActivationModeChanged", ex));
            }
        }

        private void GrowWindow()
        {
            // Without a window there is nothing to resize, and no grown state is recorded.
            NSWindow window = View.Window;
            if (window == null)
                return;

            // A little more than the panel needs.
            nfloat extra = PanelHeight + 16;

            // The window frame uses screen coordinates with the origin at the bottom, so growing
            // downward means lowering Y while raising Height.
            CGRect frame = window.Frame;

            // The window is grown downwards, but is kept above the bottom of the
            // usable screen area.
            //
            // When even the whole free screen is not enough, the window is allowed
            // to extend above the usable area rather than off the bottom.
            nfloat y = frame.Y - extra;
            // The window's own screen is preferred, and the main screen is used when the window
            // has none.
            NSScreen screen = window.Screen ?? NSScreen.MainScreen;
            if (screen != null) {
                CGRect usable = screen.VisibleFrame;
                // Example: with the window at Y=100 and extra=329, y would be -229. If the usable
                // area starts at Y=50, y is clamped to 50.
                if (y < usable.Y)
                    y = usable.Y;

                // Do not let the grown window stick out of the top of the screen
                // either, where it would be just as unreachable.
                nfloat topLimit = usable.Y + usable.Height;
                // Continuing the example: a height of 300 gives 50+300+329 = 679. That fits under
                // a usable top of 850, so y stays at 50.
                if (y + frame.Height + extra > topLimit)
                    y = NMath.Max (usable.Y, topLimit - (frame.Height + extra));
            }

            // How far the window is nudged up. Recorded so ShrinkWindow can put it
            // exactly back.
            _shiftedUpBy = y - (frame.Y - extra);

            CGRect grown = new CGRect (frame.X, y, frame.Width, frame.Height + extra);

            // A dialog's content is sized from PreferredContentSize, so resizing
            // only the window would leave the controls where they were.
            PreferredContentSize = new CGSize (
                View.Frame.Width, View.Frame.Height + extra);

            // The window resizes without animation, so the new View height is in place when
            // PlacePanelInFreeBand measures it just after.
            window.SetFrame (grown, true, false);
            _grownBy = extra;
            _windowGrown = true;

            // Autoresizing has already moved the top-pinned and bottom-pinned controls apart,
            // which opens the gap that PlacePanelInFreeBand looks for.
            PlacePanelInFreeBand();
        }

        private void ShrinkWindow()
        {
            NSWindow window = View.Window;
            if (window == null)
                return;

            // The calculation starts from the current frame, so if the user moved the window while
            // it was grown, it shrinks around that new position.
            CGRect frame = window.Frame;
            // Back up by both the height grown and the offset used to clear the
            // bottom edge, so every control returns to its own place.
            CGRect restored = new CGRect (
                frame.X, frame.Y + _grownBy - _shiftedUpBy,
                frame.Width, frame.Height - _grownBy);

            // The content size is reduced by the same amount GrowWindow added, bringing the dialog
            // back to its designed size.
            PreferredContentSize = new CGSize (
                View.Frame.Width, View.Frame.Height - _grownBy);

            window.SetFrame (restored, true, false);
            // _grownBy is left as it is; the next GrowWindow overwrites it before it is used
            // again.
            _windowGrown = false;
            _shiftedUpBy = 0;
        }

        /// <summary>
        /// Puts the panel into the largest free vertical band of the window, so
        /// that none of it overlaps the other controls.
        /// </summary>
        private void PlacePanelInFreeBand()
        {
            nfloat viewH;
            {
                CoreGraphics.CGRect viewFrame = View.Frame;
                viewH = viewFrame.Height;
            }

            // Every control still on the window, as a band of its height only.
            List<CoreGraphics.CGRect> taken = new List<CoreGraphics.CGRect> ();
            // Hidden views are skipped along with the panel, and so are zero-size views, so only
            // controls the user can see count as taken space.
            foreach (NSView sub in View.Subviews) {
                if (sub == _offlinePanel || sub.Hidden)
                    continue;
                nfloat subHeight;
                nfloat subWidth;
                {
                    CoreGraphics.CGRect f = sub.Frame;
                    subHeight = f.Height;
                    subWidth = f.Width;
                }
                if (subHeight <= 0 || subWidth <= 0)
                    continue;
                taken.Add (sub.Frame);
            }
            // Sorting by Y lets the merge below scan the bands from bottom to top in a single
            // pass.
            taken.Sort ((a, b) => a.Y.CompareTo (b.Y));

            // Merge overlapping bands, then find the widest gap between them.
            List<CoreGraphics.CGRect> merged = new List<CoreGraphics.CGRect> ();
            foreach (CoreGraphics.CGRect t in taken) {
                if (merged.Count > 0) {
                    CoreGraphics.CGRect last = merged[merged.Count - 1];
                    // Bands that overlap or just touch are merged, so [10,40] and [40,60] become a
                    // single band [10,60].
                    if (t.Y <= last.Y + last.Height) {
                        nfloat bottom = NMath.Max (last.Y + last.Height, t.Y + t.Height);
                        // X and width are fixed at 0 and 1 because only the vertical extent of
                        // each band matters here.
                        merged[merged.Count - 1] = new CoreGraphics.CGRect (0, last.Y, 1, bottom - last.Y);
                        continue;
                    }
                }
                merged.Add (new CoreGraphics.CGRect (0, t.Y, 1, t.Height));
            }

            nfloat bestY = 8;
            nfloat bestH = 0;
            nfloat below = 0;
            foreach (CoreGraphics.CGRect block in merged) {
                // Each gap is measured from the highest point covered so far, and the first gap
                // starts at the bottom of the view (0).
                nfloat gap = block.Y - below;
                if (gap > bestH) {
                    bestH = gap;
                    bestY = below;
                }
                below = NMath.Max (below, block.Y + block.Height);
            }
            // The space between the highest band and the top of the view is a candidate too; if
            // there are no bands at all it is the whole view height, chosen at Y 0.
            nfloat aboveSpace = viewH - below;
            if (aboveSpace > bestH) {
                bestH = aboveSpace;
                bestY = below;
            }

            CoreGraphics.CGRect viewFrame2 = View.Frame;
            // The panel is inset 27pt from both sides of the view.
            nfloat widthInner = viewFrame2.Width - 27 * 2;

            // Centre the panel in that band when it fits; otherwise put it at the
            // band's bottom.
            nfloat placedY = bestY;

            // Example: a free band from 40 to 380 is 340pt tall, so the panel sits at 40 +
            // (340-313)/2 = 53.5. A band under 313pt only gets a log entry, and the panel sits at
            // the band's bottom.
            if (bestH >= PanelHeight) {
                // Centre it in the gap.
                placedY += (bestH - PanelHeight) / 2;
            } else {
                Log.WriteErrorLog (string.Format (
                    "ActivateLicDlg: largest free band is only {0}pt, panel needs {1}pt (view height {2})",
                    bestH, PanelHeight, viewH));
            }

            _offlinePanel.Frame = new CoreGraphics.CGRect (27, placedY, widthInner, PanelHeight);

            // --- position the panel's contents, top-down ------------------------
            nfloat y = PanelHeight;

            y -= 21;                                           // step-one caption
            _stepOneLabel.Frame = new CoreGraphics.CGRect (
                0, y, widthInner - 26, LabelHeight);
            // The help button sits at the right end of the first caption row, which is why that
            // caption is 26pt narrower.
            _helpButton.Frame = new CoreGraphics.CGRect (
                widthInner - 22, y - 1, 22, 22);

            y -= 84;                                           // codes box
            _requestScroll.Frame = new CoreGraphics.CGRect (
                0, y, widthInner, RequestBoxHeight);

            y -= 37;                                           // copy button
            _copyButton.Frame = new CoreGraphics.CGRect (
                widthInner - ButtonWidth, y, ButtonWidth, ButtonHeight);

            y -= 24;                                           // step-two caption
            _stepTwoLabel.Frame = new CoreGraphics.CGRect (
                0, y, widthInner, LabelHeight);

            y -= 104;                                          // import box
            _codeScroll.Frame = new CoreGraphics.CGRect (
                0, y, widthInner, InstallBoxHeight);

            y -= 37;                                           // install button
            // The last row ends at y=6, the 6pt left over from the 313pt panel height.
            _installButton.Frame = new CoreGraphics.CGRect (
                widthInner - ButtonWidth, y, ButtonWidth, ButtonHeight);
        }

        private void SetRequestArea (bool enabled, string text)
        {
            // Called before the panel is built, this does nothing, because the text view does not
            // exist yet.
            if (_requestView == null)
                return;
            _requestView.Value = text ?? string.Empty;
            _requestView.Selectable = enabled;
            // The enabled text colour follows the same mode flag as AwakeFromNib; a disabled
            // request area shows in the disabled control colour.
            _requestView.TextColor = enabled
                ? (ConstantsDll.iBKModeG == 2 ? NSColor.White : NSColor.Black)
                : NSColor.DisabledControlText;
            // Copy is enabled only when the area holds a real request code rather than the
            // placeholder text.
            if (_copyButton != null)
                _copyButton.Enabled = enabled;
        }

        // --------------------------------------------------------------
        //  Request code (msapp 5)
        // --------------------------------------------------------------
        internal int RunOfflineRequest ()
        {
            // Both matching key checks pick the same product name, so the edition does not change
            // the request arguments.
            string product = ConstantsDll.PRODUCTNAMELIC;
            string licKey = ConstantsDll.strLicG.ToUpper ();

            // Uses the key globals set by ApplyButtonClick and only HASHCODE1 and HASHCODE2, so a
            // key that matches only HASHCODE3 gets result 1 and the "Activation failed" alert.
            if (Constants.class1Obj.GetEncryptedEmail (ConstantsDll.strEmailG, ConstantsDll.HASHCODE1) == licKey)
                product = ConstantsDll.PRODUCTNAMELIC;
            else if (Constants.class1Obj.GetEncryptedEmail (ConstantsDll.strEmailG, ConstantsDll.HASHCODE2) == licKey)
                product = ConstantsDll.PRODUCTNAMELIC;
            else
                return 1;

            string output;
            int exit = RunMsapp (
                "5 " + Quote (ConstantsDll.strEmailG) + " " +
                       Quote (ConstantsDll.strLicG) + " " +
                       Quote (product), out output);

            // Success needs both exit code 0 and non-blank output; exit 0 with empty output falls
            // to the default failure message.
            if (exit == 0 && !string.IsNullOrWhiteSpace (output)) {
                SetRequestArea (true, output.Trim ());
                Warn ("Request code generated",
                    "Copy the request code and open the activation page on a computer with internet access. Paste the activation code you receive into step 2.",
                    NSAlertStyle.Informational);
                return 0;
            }

            string reason;
            switch (exit) {
                case 2:  reason = ConstantsDll.TENTHREEEIGHTTWO;   break;
                case 3:  reason = ConstantsDll.TENTHREEEIGHTTHREE; break;
                case 5:  reason = ConstantsDll.TENTHREEEIGHTFIVE;  break;
                // Exit 32 is handled only here, with a message written inline rather than taken
                // from ConstantsDll.
                case 32: reason = "This computer could not be identified, so it cannot be activated offline. Please contact support."; break;
                default: reason = ConstantsDll.TENTHREEEIGHTONE;   break;
            }
            // After a failure the request area goes back to the disabled placeholder, so an old
            // request code is not left ready to copy.
            SetRequestArea (false, RequestPlaceholder);
            Warn ("Could not create the request code", reason, NSAlertStyle.Warning);
            return 2;
        }

        // --------------------------------------------------------------
        //  Install
        //
        //  Feed the activation code the user pasted through msapp 6.
        // --------------------------------------------------------------
        private void InstallClicked()
        {
            try {
                string email;
                string licKey;
                string productName;
                // ReadAndValidateInputs shows its own alert when the email or key is missing; the
                // key it returns is upper-cased.
                if (!ReadAndValidateInputs (out email, out licKey, out productName))
                    return;

                // The product name returned as null is replaced by
                // "<PRODUCTNAMELIC>,<PRODUCTNAMEDIR>", the same form that VerifyOfflineLicence
                // sends.
                productName = ConstantsDll.PRODUCTNAMELIC + "," + ConstantsDll.PRODUCTNAMEDIR;

                string code = ((_codeView.Value ?? string.Empty)).Trim ();
                // All whitespace is removed, so a code pasted over several lines, such as "AB
                // CD\nEF", becomes "ABCDEF".
                code = Regex.Replace (code, @"\s+", "");

                // A blank paste is "nothing to check", not "the code is wrong".
                if (code.Length == 0) {
                    Warn ("Activation code is missing",
                        "Paste the activation code you received into step 2.",
                        NSAlertStyle.Warning);
                    return;
                }

                string output;
                int exit = RunMsapp (
                    "6 " + Quote (email) + " " + Quote (licKey) + " " +
                           Quote (productName) + " " + Quote (code), out output);

                // The helper output is stored whether the install succeeds or fails.
                ConstantsDll.NINE25 = (output ?? string.Empty).Trim ();

                if (exit == 0) {
                    // The product type follows from the licence key.
                    int productType;
                    // The product type is chosen only after the helper accepts the code: HASHCODE1
                    // gives 2 and HASHCODE2 gives 3, and any other key stops here.
                    if (Constants.class1Obj.GetEncryptedEmail (email,
                            ConstantsDll.HASHCODE1) == licKey)
                        productType = 2;
                    else if (Constants.class1Obj.GetEncryptedEmail (email,
                            ConstantsDll.HASHCODE2) == licKey)
                        productType = 3;
                    else {
                        Warn ("Activation failed", ConstantsDll.TENTHREEEIGHT, NSAlertStyle.Warning);
                        return;
                    }

                    // The final argument here is 1, where the online route passes 0.
                    bool ok = Constants.class1Obj.ActivateLic (
                        productType, email, licKey, 1);
                    if (ok) {
                        // Success follows the same steps as the online route: an alert, the
                        // hide-button event, the product type global, and dismissal.
                        Warn (ConstantsDll.TENTHREESEVEN, ConstantsDll.TENTHREESIX,
                            NSAlertStyle.Informational);
                        RaiseHideActButton ();
                        ConstantsDll.strProdTypeG = productType.ToString ();
                        DismissViewController (this);
                        return;
                    }
                    Warn ("Activation failed",
                        "The activation code was accepted but the licence could not be saved.",
                        NSAlertStyle.Warning);
                    return;
                }

                // A failure says which check failed.
                Warn ("Activation failed", DescribeInstallFailure (exit), NSAlertStyle.Warning);
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.InstallClicked", ex));
                // Any exception also shows the user a generic failure message, not just a log
                // entry.
                Warn ("Activation failed", ConstantsDll.TENTHREEEIGHTONE, NSAlertStyle.Warning);
            }
        }

        // What msapp's exit code means, in the words the user sees.
        private static string DescribeInstallFailure (int code)
        {
            // Maps the helper's exit code to a user message. A helper that could not start returns
            // -1, which falls to the generic message, as do unknown codes.
            switch (code) {
                case 42:
                    return "The activation code is missing.";
                case 51:
                    return "The activation code is incomplete. Copy the whole code, with nothing missing.";
                case 52:
                    return "That activation code is not valid. Please generate a new request code and try again.";
                case 53:
                    return "That activation code belongs to a different computer.";
                case 54:
                    return "This licence has expired.";
                case 55:
                    return "The system clock appears to be wrong. Please correct the date and time, then try again.";
                case 56:
                    return "This computer could not be identified. Please contact support.";
                case 57:
                    return "This activation code was issued for a different version of the product. Please contact support.";
                default:
                    return ConstantsDll.TENTHREEEIGHTONE;
            }
        }

        private bool ReadAndValidateInputs (out string email, out string licKey, out string productName)
        {
            // Cleans the inputs the same way ApplyButtonClick does, and in addition upper-cases
            // the key so it can be compared directly with GetEncryptedEmail output.
            email = Regex.Replace (EmailText.StringValue ?? string.Empty, @"\s+", "");
            email = email.Trim ();
            licKey = Regex.Replace (
                LicText.StringValue ?? string.Empty, @"\s+", "").ToUpper ();
            licKey = licKey.Trim ();
            productName = null;

            if (email.Length == 0) {
                // The message is passed as the alert title with no detail, and Warn turns the null
                // detail into an empty string.
                Warn ("Email id is missing. Please enter Email id.", null, NSAlertStyle.Warning);
                return false;
            }
            if (licKey.Length == 0) {
                Warn ("License key is missing. Please enter License key.", null, NSAlertStyle.Warning);
                return false;
            }
            return true;
        }

        // ==============================================================
        //  Checking a stored offline licence (msapp 7).
        // ==============================================================
        internal enum OfflineLicenceState {
            /// <summary>
            /// A stored offline licence checks out (helper exit 0).
            /// </summary>
            Valid,
            /// <summary>
            /// Returned for exit 8, and also for -1, when the helper could not be started or threw
            /// an exception.
            /// </summary>
            NotOffline,
            /// <summary>
            /// Any other exit code; the out message then explains why.
            /// </summary>
            Invalid
        }

        internal static OfflineLicenceState VerifyOfflineLicence (out string message)
        {
            message = null;
            // This overload checks the email and key held in the shared globals.
            return VerifyOfflineLicence (ConstantsDll.strEmailG, ConstantsDll.strLicG, out message);
        }

        internal static OfflineLicenceState VerifyOfflineLicence (
            string email, string licKey, out string message)
        {
            message = null;
            string product = ConstantsDll.PRODUCTNAMELIC + "," + ConstantsDll.PRODUCTNAMEDIR;
            string output;
            // Sends mode 7 with the email, the key and the combined product name, each quoted.
            int exit = RunMsappStatic (
                "7 " + Quote (email) + " " + Quote (licKey) + " " + Quote (product), out output);

            switch (exit) {
                case -1: return OfflineLicenceState.NotOffline;
                case 0:  return OfflineLicenceState.Valid;
                case 8:  return OfflineLicenceState.NotOffline;
            }

            // For Invalid only, the message is filled in and also logged together with the exit
            // code.
            message = DescribeVerifyFailure (exit);
            Log.WriteErrorLog ("offline licence check failed (" + exit.ToString () + "): " + message);
            return OfflineLicenceState.Invalid;
        }

        private static string DescribeVerifyFailure (int code)
        {
            // Codes 51 to 57 match those in DescribeInstallFailure, worded for a stored licence;
            // 58 and 59 appear only in this check.
            switch (code) {
                case 51: return "The stored licence file is damaged. Please activate again.";
                case 52: return "The stored licence is not valid. Please activate again.";
                case 53: return "This licence was activated on a different computer. Please activate this computer.";
                case 54: return "Your licence has expired.";
                case 55: return "Your system clock appears to be wrong. Please correct the date and time, then start the application again.";
                case 56: return "This computer could not be identified. Please contact support.";
                case 57: return "The stored licence was issued for a different version of the product. Please contact support.";
                case 58: return "The stored licence is for a different email address or licence key. Please activate again.";
                case 59: return "The stored licence is for a different edition of the product. Please contact support.";
                default:
                    return ConstantsDll.TENTHREEEIGHTONE;
            }
        }

        /// <summary>
        /// Identical to RunMsapp apart from the log text. It is static so that VerifyOfflineLicence
        /// can run without a dialog instance.
        /// </summary>
        private static int RunMsappStatic (string arguments, out string output)
        {
            output = string.Empty;
            try {
                using (Process process = Process.Start (new ProcessStartInfo {
                    FileName = ConstantsDll.efl,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                })) {
                    // A null process and an exception both return -1, with output left as an empty
                    // string.
                    if (process == null) {
                        Log.WriteErrorLog ("ActivateLicDlg: msapp did not start (offline verify)");
                        return -1;
                    }
                    // Output is read fully before WaitForExit, so a helper that writes a lot
                    // cannot block on a full pipe.
                    output = process.StandardOutput.ReadToEnd ();
                    process.WaitForExit ();
                    return process.ExitCode;
                }
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.RunMsappStatic", ex));
                return -1;
            }
        }

        private int RunMsapp (string arguments, out string output)
        {
            // Output starts as an empty string, so callers get a non-null value even when the
            // helper never runs.
            output = string.Empty;
            try {
                using (Process process = Process.Start (new ProcessStartInfo {
                    FileName = ConstantsDll.efl,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                })) {
                    if (process == null) {
                        Log.WriteErrorLog ("ActivateLicDlg: msapp did not start");
                        return -1;
                    }
                    output = process.StandardOutput.ReadToEnd ();
                    process.WaitForExit ();
                    return process.ExitCode;
                }
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.RunMsapp", ex));
                return -1;
            }
        }

        private static string Quote (string value)
        {
            // msapp takes one argv; an empty pair keeps the count right.
            if (string.IsNullOrEmpty (value))
                return "\"\"";
            // Embedded double quotes are removed rather than escaped, so ab"c becomes "abc" and
            // cannot end the argument early.
            return "\"" + value.Replace ("\"", "") + "\"";
        }

        private void CopyRequestClicked ()
        {
            try {
                string text = ((_requestView.Value ?? string.Empty)).Trim ();
                // With no text, the pasteboard is left untouched, so earlier clipboard contents
                // survive.
                if (text.Length == 0)
                    return;

                NSPasteboard pb = NSPasteboard.GeneralPasteboard;
                // Declaring the type clears the general pasteboard and takes ownership of it
                // before the string is written.
                pb.DeclareTypes (new string[] { "public.utf8-plain-text" }, null);
                pb.SetStringForType (text, "public.utf8-plain-text");
            } catch (Exception ex) {
                Log.WriteErrorLog (string.Format (
                    "{0} exception caught in ActivateLicDlg.CopyRequestClicked", ex));
            }
        }

        private static class NMath {
            /// <summary>
            /// Returns b when the two values are equal; this is used for the band edges and the
            /// window Y limits.
            /// </summary>
            public static nfloat Max (nfloat a, nfloat b) { return a > b ? a : b; }
        }

        private void Warn (string title, string detail, NSAlertStyle style)
        {
            NSAlert alert = new NSAlert ();
            alert.AlertStyle = style;
            alert.MessageText = title;
            alert.InformativeText = detail ?? string.Empty;
            // Informational alerts show the application icon, and all other styles show the
            // caution icon.
            alert.Icon = NSImage.ImageNamed (
                style == NSAlertStyle.Informational ? NSImageName.ApplicationIcon : NSImageName.Caution);
            using (alert) {
                // RunModal blocks until the user closes the alert, and the using block disposes
                // the alert afterwards.
                alert.RunModal ();
            }
        }
	}
}
