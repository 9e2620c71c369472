using System.IO;
using System.Text;
using Xunit;

namespace Tests.Wpf
{
    public class HelpFileTests
    {
        /// <summary>ShellViewModel.ShowHelp opens these names from the program's folder: they are built beside it as compiled help.</summary>
        [Fact]
        public void HelpFilesLieBesideTheProgramAsCompiledHelp()
        {
            // The program's files, the help among them, are copied beside the tests.
            string folder = System.AppDomain.CurrentDomain.BaseDirectory;
            foreach (string name in new[] { "Diver-Field Help-EN.chm", "Diver-Field Help-NL.chm" })
            {
                byte[] head = new byte[4];
                using (var file = File.OpenRead(Path.Combine(folder, name)))
                {
                    file.Read(head, 0, 4);
                }
                Assert.Equal("ITSF", Encoding.ASCII.GetString(head));
            }
        }
    }
}
