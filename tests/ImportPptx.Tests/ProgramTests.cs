using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ImportPptx.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void ConvertsATwoSlideDeckWithTextAndPicture()
        {
            var run = new Importer().Import(Deck.Base);

            Assert.Equal(0, run.ExitCode);
            Assert.Equal(2, run.Slides.Count);
            var text = run.Items(0).Single(x => (string)x["Type"] == "HHTextBoard");
            Assert.Equal("Hello world ", (string)text["txt"]["content"][0]["line"][0]["text"]);
            var picture = run.Items(0).Single(x => (string)x["Type"] == "HHImagePic");
            string png = run.Resource(picture);
            using (var md5 = MD5.Create())
            {
                Assert.Equal(Path.GetFileName(png), string.Concat(md5.ComputeHash(File.ReadAllBytes(png)).Select(b => b.ToString("x2"))) + ".png");
            }
        }

        [Fact]
        public void ArgumentErrors()
        {
            Assert.Equal(-11, new Importer().Run("deck.pptx", "res", "out.json", "1920,1080").ExitCode);
            Assert.Equal(-12, new Importer().Run("missing.pptx", "res", "out.json", "1920,1080", "1").ExitCode);
        }
    }
}
