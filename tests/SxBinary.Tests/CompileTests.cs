using SxBinary;

namespace SxBinary.Tests;

public class CompileTests
{
    // Only typedefs: a struct builds an SBStructure, whose constructor reads MainWindow and so loads WPF.
    [Fact]
    public void SyntaxErrorIsReportedWithFileAndLine()
    {
        string path = Path.Combine(Path.GetTempPath(), "sxb_def_" + Guid.NewGuid().ToString("N"));
        File.WriteAllLines(path, new[]
        {
            "// types",
            "typedef int32 count_t;",
            "typedef count_t other;",
            "typedef string(head8) name8; typedef string(fix(2 * (3 + 1)) : UTF8) name_t;",
            "/* a comment",
            "   over lines */",
            "  other x;",
        });
        try
        {
            var structures = new SBStructures();
            Assert.Equal(2, structures.CompileStructureCode(path));
            var errors = structures.Notifies.ErrorList;
            Assert.All(errors, e => Assert.Equal((path.Replace('\\', '/'), 7, 3), (e.Path, e.StartLine, e.StartColumn)));
            Assert.Equal("Syntax error, unexpected TYPE", errors[0].message);
        }
        finally
        {
            File.Delete(path);
        }
    }

    // The name "_" may be given to any number of structures; null stands for them, as a structure loads WPF.
    [Fact]
    public void UnderscoreStructureNameMayRepeat()
    {
        var structures = new SBStructures();
        Assert.True(structures.Add("_", null));
        Assert.True(structures.Add("_", null));
        Assert.False(structures.Add("a", null) && structures.Add("a", null));
    }

    // Outside a struct there is no member to name (rules 61 and 62), and a number too large for a long
    // is reported by the scanner: each is counted as an error instead of a crash.
    [Theory]
    [InlineData("typedef string(fix(n)) name_t;", "No variables named 'n' are found.")]
    [InlineData("typedef string(fix(sizeof(n))) name_t;", "No variables named 'n' are found.")]
    [InlineData("typedef string(fix(99999999999999999999)) name_t;", "The number '99999999999999999999' is too large.")]
    public void DefinitionErrorIsReported(string definition, string message)
    {
        string path = Path.Combine(Path.GetTempPath(), "sxb_def_" + Guid.NewGuid().ToString("N"));
        File.WriteAllLines(path, new[] { definition });
        try
        {
            var structures = new SBStructures();
            Assert.Equal(1, structures.CompileStructureCode(path));
            var e = structures.Notifies.ErrorList[0];
            Assert.Equal((1, 20, message), (e.StartLine, e.StartColumn, e.message));
        }
        finally
        {
            File.Delete(path);
        }
    }
}
