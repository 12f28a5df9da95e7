using Xunit;

namespace MacMBoxExport.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartLoadsTheMainWindowWithItsOutletsAndRunsViewDidLoad()
        {
            // "show" prints the popup's items and selection.
            string output = AppHarness.Run("show PopupExportType\n", out ViewController vc);
            Assert.NotNull(vc);
            Assert.NotNull(AppHarness.Get<AppKit.NSTabView>(vc, "TabView"));
            // PST is selected when the window loads.
            Assert.Equal("PST", AppHarness.Get<AppKit.NSPopUpButton>(vc, "PopupExportType").TitleOfSelectedItem);
            Assert.NotNull(Constants.class1Obj);
            Assert.NotNull(AppHarness.Get<Node>(vc, "nodeTree"));
            // The window starts with the demo product title.
            Assert.Contains("TITLE " + ConstantsDll.PRODUCTNAMEDEMO, output);
            Assert.Contains("items=[PST,", output);
        }
    }
}
