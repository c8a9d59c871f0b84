using Wpf_SelvaVio;
using Xunit;

namespace SelvaVio.Tests
{
    public class MainWndTests
    {
        [Fact]
        public void RecentFilesPutTheLastOpenedShowFirstOnceAndKeepTheNewestTen()
        {
            var recent = new RecentFiles();
            for (int i = 0; i < 12; i++)
                recent.AddFile($"show{i}.wshow");
            recent.AddFile("show5.wshow");

            Assert.Equal(RecentFiles.MAX_FILES, recent.Count);
            Assert.Equal("show5.wshow", recent[0]);
            Assert.Equal("show11.wshow", recent[1]);
            Assert.Single(recent, "show5.wshow");
            Assert.DoesNotContain("show1.wshow", recent);
        }
    }
}
