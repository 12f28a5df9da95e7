/*
 * Lays out the window's header and fetches a Microsoft Graph access token. ResizableHeaderView
 * stacks a blue top band, holding an icon and two product-name labels, over a light band with one
 * borderless button per entry in titles; a click raises MenuItemClicked with that button's index.
 * Every frame comes from UpdateFrames, which the constructor, Layout and SetFrameSize run again
 * from the current Bounds. GetGraphAccessToken builds an Aspose Graph client and returns 0 when a
 * token result with an access token exists, and 1 otherwise.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using Aspose.Email.Clients.Graph;
using System.Linq;
using System.Threading.Tasks;
using static MacMBoxExport.ConstantsDll;


namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        private sealed partial class ResizableHeaderView : NSView
        {
            /// <summary>
            /// Text widths in points for the menu buttons, by index; UpdateFrames adds each one to
            /// the image allowance, and indexes beyond this array use 65 through TextWidthAt.
            /// </summary>
            private readonly nfloat[] textWidths = { 40, 65, 70, 35, 65, 60 };

            public ResizableHeaderView(CGRect frame) : base(frame)
            {
                WantsLayer = true;
                topView = CreateColoredView(NSColor.FromRgb(5, 122, 236));
                menuView = CreateColoredView(NSColor.FromRgb(154, 217, 234));
                iconView = new NSImageView
                {
                    Image = LoadResourceImage(HeaderIconResource),
                    ImageScaling = NSImageScale.ProportionallyUpOrDown,
                    ImageAlignment = NSImageAlignment.TopLeft
                };
                topView.AddSubview(iconView);

                titleLabel = CreateLabel(PRODUCTNAMEFORIMAGE1, NSColor.White, NSFont.BoldSystemFontOfSize(20));
                subtitleLabel = CreateLabel(PRODUCTNAMEFORIMAGE2, NSColor.White, NSFont.BoldSystemFontOfSize(12));
                topView.AddSubview(titleLabel);
                topView.AddSubview(subtitleLabel);

                // Creates one button per title. An image is loaded only when imageNames has an
                // entry at the same index; otherwise the button shows text only. ToArray runs the
                // Select once, so each button is created and added to menuView a single time.
                menuButtons = titles.Select((title, index) =>
                {
                    NSImage buttonImage = index < imageNames.Length ? LoadResourceImage(imageNames[index]) : null;
                    var button = new NSButton
                    {
                        Title = title,
                        Image = buttonImage,
                        ImagePosition = buttonImage == null ? NSCellImagePosition.NoImage : NSCellImagePosition.ImageLeft,
                        ImageScaling = NSImageScale.ProportionallyUpOrDown,
                        Bordered = false,
                        Transparent = false,
                        ToolTip = title
                    };

                    // The attributed title replaces the plain Title's styling: the whole text
                    // draws black in 12-point bold. NSRange counts UTF-16 units, which matches C#
                    // string Length.
                    var attributed = new NSMutableAttributedString(title);
                    var range = new NSRange(0, title.Length);
                    attributed.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Black, range);
                    attributed.AddAttribute(NSStringAttributeKey.Font, NSFont.BoldSystemFontOfSize(12), range);
                    button.Cell.AttributedTitle = attributed;
                    button.SetButtonType(NSButtonType.MomentaryPushIn);
                    // index is captured per button, so the handler reports that button's position
                    // in titles; the null check skips the call when there are no subscribers.
                    button.Activated += (sender, args) => MenuItemClicked?.Invoke(index);
                    menuView.AddSubview(button);
                    return button;
                }).ToArray();

                AddSubview(topView);
                AddSubview(menuView);
                UpdateFrames();
            }

            private static NSView CreateColoredView(NSColor color)
            {
                return new NSView
                {
                    WantsLayer = true,
                    Layer = { BackgroundColor = color.CGColor }
                };
            }

            private static NSTextField CreateLabel(string text, NSColor color, NSFont font)
            {
                var label = new NSTextField();
                // Null text becomes an empty label; because no background is drawn, the band's
                // color shows behind the text.
                label.StringValue = text ?? string.Empty;
                label.Editable = false;
                label.Selectable = false;
                label.Bordered = false;
                label.DrawsBackground = false;
                label.TextColor = color;
                label.Font = font;
                label.Alignment = NSTextAlignment.Left;
                return label;
            }

            private static NSImage LoadResourceImage(string name)
            {
                // Looks the name up in the app bundle with HeaderImageExtension first. If no file
                // is found, it falls back to a named image, which may be null.
                var path = NSBundle.MainBundle.PathForResource(name, HeaderImageExtension);
                if (string.IsNullOrEmpty(path))
                {
                    return NSImage.ImageNamed(name);
                }
                return new NSImage(path);
            }

            public override void Layout()
            {
                base.Layout();
                UpdateFrames();
            }

            public override void SetFrameSize(CGSize newSize)
            {
                base.SetFrameSize(newSize);
                // Skips the update while topView or menuView is still null, as when the frame
                // changes before the constructor has created them.
                if (topView != null && menuView != null)
                {
                    UpdateFrames();
                }
            }

            private void UpdateFrames()
            {
                var bounds = Bounds;
                // The bottom 35% of the height is the menu band and the rest is the top band.
                // Example: a 100-point header gives a 35-point menu at y 0 and a 65-point top band
                // at y 35.
                nfloat menuHeight = bounds.Height * 0.35f;
                topView.Frame = new CGRect(bounds.X, bounds.Y + menuHeight, bounds.Width, bounds.Height - menuHeight);
                menuView.Frame = new CGRect(bounds.X, bounds.Y, bounds.Width, menuHeight);

                // The icon is a square 12 points shorter than the top band, placed 6 points in
                // from the bottom-left corner. With a 65-point band it is 53 points wide and the
                // text starts at x 75; negative sizes clamp to 0.
                nfloat iconSize = topView.Bounds.Height - 12;
                if (iconSize < 0) iconSize = 0;
                iconView.Frame = new CGRect(12, 6, iconSize, iconSize);

                nfloat textX = 12 + 10 + iconSize;
                nfloat textWidth = topView.Bounds.Width - textX - 12;
                if (textWidth < 0) textWidth = 0;

                // Font sizes scale with the band width divided by 734, clamped between 0.8 and
                // 1.15. A 500-point band gives 0.68, which is raised to 0.8 for a 16-point title;
                // 1000 points gives 1.15 for a 23-point title.
                nfloat titleScale = topView.Bounds.Width / 734f;
                if (titleScale < 0.8f) titleScale = 0.8f;
                if (titleScale > 1.15f) titleScale = 1.15f;

                titleLabel.Font = NSFont.BoldSystemFontOfSize(20 * titleScale);
                subtitleLabel.Font = NSFont.BoldSystemFontOfSize(12 * titleScale);

                titleLabel.Frame = new CGRect(textX, topView.Bounds.Height - 30, textWidth, 25);
                subtitleLabel.Frame = new CGRect(textX, 15, textWidth, 18);

                // Each button gets a square allowance equal to the menu band height minus 6, while
                // the button frames themselves use the full band height.
                nfloat buttonHeight = menuView.Bounds.Height - 6;
                if (buttonHeight < 0) buttonHeight = 0;

                // At least one button and at most all of them are right-aligned, whatever
                // MENURIGHTALIGNEDCOUNT holds; with no buttons, both counts are 0 and nothing is
                // placed. Six buttons with a count of 2 give four on the left and two on the
                // right.
                int rightCount = Math.Min(Math.Max(MENURIGHTALIGNEDCOUNT, 1), menuButtons.Length);
                int leftCount = menuButtons.Length - rightCount;
                nfloat left = 10;
                for (int i = 0; i < leftCount; i++)
                {
                    // Width is the allowance plus 4 plus the text width. With a 35-point band,
                    // button 0 is 29+4+40=73 points wide at x 10, and button 1 starts at
                    // 10+73+18=101.
                    nfloat width = buttonHeight + 4 + TextWidthAt(i);
                    menuButtons[i].Frame = new CGRect(left, 0, width, menuView.Bounds.Height);
                    left += width + 18;
                }

                nfloat right = menuView.Bounds.Width - 10;
                // Right-aligned buttons are placed from the last one leftwards, starting 10 points
                // from the right edge with 12-point gaps, so from left to right they still follow
                // the order of titles.
                for (int i = menuButtons.Length - 1; i >= leftCount; i--)
                {
                    nfloat width = buttonHeight + 4 + TextWidthAt(i);
                    menuButtons[i].Frame = new CGRect(right - width, 0, width, menuView.Bounds.Height);
                    right -= width + 12;
                }
            }

            private nfloat TextWidthAt(int index)
            {
                if (index < 0 || index >= textWidths.Length)
                {
                    return 65;
                }
                return textWidths[index];
            }
        }

        private async Task<int> GetGraphAccessToken()
        {
            int iRet = 1;
            try
            {
                AccessParameters parameters = new AccessParameters();
                parameters.TenantId = DT;
                parameters.ClientId = DC;
                parameters.ClientSecret = TC;
                parameters.UserId = "";
                // iAsyncThreadRet reads 0 while the token request runs; the finally block sets it
                // to 1 on every exit, including the early return.
                ConstantsDll.iAsyncThreadRet = 0;
                // Clears resultTar so the check at the end cannot pass on a value left over from
                // an earlier call.
                resultTar = null;
                tokenProviderTar = new GraphTokenProviderTar(parameters);
                clientTar = GraphClient.GetClient(tokenProviderTar, parameters.TenantId);
                try
                {
                    tokenProviderTar.GetAccessToken(true);
                }
                catch (System.Exception ex)
                {
                    // A failing token request is only logged; control continues to the resultTar
                    // check, which then decides the result.
                    LogDll.WriteErrorLog(" " + string.Format(One, ex) + " in VC.T1EL1.02");
                }
            }
            catch (System.Exception ex)
            {
                string strExp = string.Format(One, ex);
                LogDll.WriteErrorLog(" " + strExp + " in VC.T1EL1.01");
                return 1;
            }
            finally
            {
                ConstantsDll.iAsyncThreadRet = 1;
            }
            //////////////IF UNABLE TO GET ACCESS TOKEN THEN EXIT THREAD////////////
            if (resultTar == null || resultTar.AccessToken == null)
            {
                iRet = 1;
            }
            //////////////IF UNABLE TO GET ACCESS TOKEN THEN EXIT THREAD END////////////
            else
            {
                iRet = 0;
            }
            return iRet;
        }
    }
}
