/*
 * Checks static helpers of Tool on throwaway folders: a configuration round trip under a fresh
 * application path, a recursive directory copy, natural ordering of names that contain numbers,
 * and the dongle calls. Each test makes its own GUID-named folders, so no state carries from one
 * test to the next.
 */
using MyControls;
using MyTool;

namespace MyVision.Tests
{
    public class ToolTests
    {
        /// <summary>
        /// The "N" format drops the hyphens, and the trailing separator lets callers append names
        /// by plain concatenation.
        /// </summary>
        private static string NewFolder() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        [Fact]
        public void Config_FirstStartHasOneProductAndWritesAreReadBack()
        {
            GlobalVar.strApplicationPath = NewFolder();
            Directory.CreateDirectory(GlobalVar.strApplicationPath);

            Assert.True(Tool.ReadStringConfig("产品列表", out var products));
            Assert.Single(products.Split(','));
            Assert.True(Tool.WriteConfig("产品列表", products + ",产品2"));
            Assert.True(Tool.ReadStringConfig("产品列表", out var written));
            Assert.Equal(products + ",产品2", written);
            // A missing key yields false together with an empty string rather than null.
            Assert.False(Tool.ReadStringConfig("没有的键", out var missing));
            Assert.Equal("", missing);
        }

        [Fact]
        public void CopyDirectory_CopiesTheWholeTreeAndFailsOnAMissingSource()
        {
            var src = NewFolder();
            Directory.CreateDirectory(Path.Combine(src, "流程1"));
            File.WriteAllText(Path.Combine(src, "流程1", "default.nds"), "[]");
            var dst = NewFolder();

            Assert.True(Tool.CopyDirectory(src, dst));
            Assert.Equal("[]", File.ReadAllText(Path.Combine(dst, "流程1", "default.nds")));
            Assert.False(Tool.CopyDirectory(NewFolder(), NewFolder()));
        }

        [Fact]
        public void NaturalStringComparer_OrdersNumbersByValue()
        {
            // Ordinal order would put 流程10 before 流程2, because '1' sorts before '2'.
            var names = new[] { "流程10", "流程2", "流程1", "A" }.OrderBy(n => n, new NaturalStringComparer()).ToArray();
            Assert.Equal(new[] { "A", "流程1", "流程2", "流程10" }, names);
        }

        [Fact]
        public void Dongle_CheckAndRegistrationAreRefused()
        {
            Assert.False(Tool.CheckDog());
            Assert.False(Tool.RegistrationDog());
        }
    }
}
