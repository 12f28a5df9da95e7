using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppKit;
using Xunit;

namespace MacMBoxExport.Tests
{
    // Activation, licence details and quit, against the refusing msapp stand-in (stubs/msapp).
    public class LicenceTests
    {
        /// <summary>
        /// Lets reflection reach the private dialog members and static methods used below.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        [Fact]
        public void EveryActivationPathEndsInItsRefusalAndTheEditionStaysDemo()
        {
            // The key is built the way the app builds it, so the correct-key step is refused only
            // by msapp.
            string key = new MailExporter().GetEncryptedEmail("a@b.com", ConstantsDll.HASHCODE1);
            // Steps in order: no email, no key, wrong key, correct key, then offline activation
            // and Activate without a code.
            string output = AppHarness.Run("click ActLic\nclick Apply\ntype EmailText a@b.com\nclick Apply\n" +
                "type LicText WRONGKEY\nclick Apply\ntype LicText " + key + "\nclick Apply\n" +
                "click Offline activation\nclick Apply\nclick Activate\n", out ViewController vc);
            Assert.Contains("| Email id is missing. Please enter Email id. |", output);
            Assert.Contains("| License key is missing. Please enter License key. |", output);
            Assert.Contains("| Error | Wrong Email id or License key.", output);
            Assert.Contains("| Activation failed | " + ConstantsDll.TenTwo, output);      // msapp 1 refused
            Assert.Contains("| Could not create the request code | " + ConstantsDll.TENTHREEEIGHTONE, output);   // msapp 5
            Assert.Contains("| Activation code is missing |", output);

            // The install with a pasted code (the box has no outlet, so it is filled here): msapp 6 refuses.
            var dlg = (ActivateLicDlg)AppHarness.Get<List<NSViewController>>(typeof(NSApplication), "shown")[0];
            AppHarness.Get<NSTextView>(dlg, "_codeView").Value = "CODE";
            var alerts = new StringWriter();
            TextWriter oldOut = System.Console.Out;
            // Alerts are written to Console.Out, so it is captured here and always restored, or
            // later tests would lose their output.
            System.Console.SetOut(alerts);
            try { typeof(ActivateLicDlg).GetMethod("InstallClicked", Any).Invoke(dlg, null); }
            finally { System.Console.SetOut(oldOut); }
            Assert.Contains("| Activation failed | That activation code is not valid.", alerts.ToString());

            // After every refusal, the title, the ActLic button and the product type all still
            // show the demo edition.
            Assert.DoesNotContain("TITLE " + ConstantsDll.STANDARD_PRODUCTNAME, output);
            Assert.False(AppHarness.Get<NSButton>(vc, "ActLic").Hidden);
            Assert.NotEqual("2", ConstantsDll.strProdTypeG);
        }

        [Fact]
        public void DetailsOfARefusedOrEmptyAnswerAndTheOfflineCheckAreRefusals()
        {
            // A missing, empty or whitespace-only answer parses to no values.
            foreach (string answer in new[] { null, "", " \n" })
                Assert.False(LicenseDetailsService.Parse(answer).HasAnyValue);
            AppHarness.Run("", out _);
            LicenseDetailsService.Result details = LicenseDetailsService.Fetch();
            Assert.Equal(-1, details.ExitCode);
            Assert.StartsWith("No activated licence was found", details.ErrorMessage);

            // Stored email and key give the one-argument overload something to check.
            ConstantsDll.strEmailG = "a@b.com";
            ConstantsDll.strLicG = "KEY";
            // The last array element is the out message; Invoke writes it back into args.
            foreach (object[] args in new[] { new object[] { "a@b.com", "KEY", null }, new object[] { null } })
            {
                // The overload is chosen by its parameter types; the out parameter is a by-ref
                // string.
                MethodInfo verify = typeof(ActivateLicDlg).GetMethod("VerifyOfflineLicence", Any, args.Length == 1
                    ? new[] { typeof(string).MakeByRefType() }
                    : new[] { typeof(string), typeof(string), typeof(string).MakeByRefType() });
                Assert.Equal("Invalid", verify.Invoke(null, args).ToString());   // msapp 7 refuses
                Assert.Equal("The stored licence is not valid. Please activate again.", args[args.Length - 1]);
            }
        }

        [Fact]
        public void QuitAndTheCloseButtonAskFirstNoKeepsTheProgramExitEndsIt()
        {
            try
            {
                // Answer 1 (No) is given to both the quit sheet and the close button, so nothing
                // closes.
                string no = AppHarness.Run("quit\nanswer 1\nanswer 1\nclick CloseButton\n", out ViewController vc);
                Assert.Contains("SHEET -> 1000", no);
                Assert.Contains("[No, Exit] -> 1000", no);
                Assert.DoesNotContain("TERMINATE", no);
                Assert.DoesNotContain("CLOSE window", no);
                Assert.NotNull(vc);

                Assert.Contains("CLOSE window " + ConstantsDll.PRODUCTNAMEDEMO, AppHarness.Run("answer 2\nclick CloseButton\n", out _));
                string exit = AppHarness.Run("click Exit\nanswer 2\n", out _);   // the header's Exit
                Assert.Contains("SHEET -> 1001", exit);
                Assert.Contains("TERMINATE", exit);
            }
            finally
            {
                // Reset so later tests start with quitting not yet confirmed.
                ConstantsDll._quitConfirmed = false;
            }
        }
    }
}
