/*
 * Checks the lookups of the language and resource managers: unknown keys fall back to a value
 * instead of throwing, $VarN$ placeholders take the given arguments, and the Language setting
 * decides which strings are found.
 */
using System.Drawing;
using Quavinia.Common.Resources;
using Xunit;

namespace Tests.Build
{
    public class ResourcesTests
    {
        [Fact]
        public void LocalizedStringsFillVarsAndFollowTheLanguage()
        {
            Assert.Equal("Selected View", LanguageManager.GetString("SelectedView"));
            Assert.Equal("NoSuchKey", LanguageManager.GetString("NoSuchKey"));
            // Each $VarN$ is replaced by the Nth argument, and a null argument becomes empty text.
            Assert.Equal("Frame 3 of 7, ", LanguageManager.GetString("Frame $Var1$ of $Var2$, $Var3$", 3, 7, null));
            try
            {
                // With fr the key itself comes back, as for an unknown key; upper-case EN finds
                // English again, and finally resets Language to empty.
                LanguageManager.Language = "fr";
                Assert.Equal("SelectedView", LanguageManager.GetString("SelectedView"));
                LanguageManager.Language = "EN";
                Assert.Equal("Selected View", LanguageManager.GetString("SelectedView"));
            }
            finally { LanguageManager.Language = ""; }
        }

        [Fact]
        public void ImagesAndCursorsByName()
        {
            Assert.IsAssignableFrom<Image>(ResourceManager.GetImage("ToolPanOnSmall"));
            Assert.Null(ResourceManager.GetImage("NoSuchImage"));
            // Repeated calls with one name return the very same image.
            Assert.Same(ResourceManager.GetCachedImage("ViewAxialOn"), ResourceManager.GetCachedImage("ViewAxialOn"));
            Assert.NotNull(ResourceManager.GetCursor("WindowLevel"));
            Assert.Equal("", ResourceManager.GetString("NoSuchString"));
        }
    }
}
