/*
 * Runs the example's entry point in-process through reflection and checks its exit codes, its
 * mapping file, and that GUIDs kept in guids.txt survive a rerun.
 */
using System.IO;
using System.Reflection;

namespace NupkgToUpm.CommonLogic.Tests;

public class ExampleTests
{
    private static int Run(params string[] args) =>
        (int)Assembly.Load("NupkgToUpm.Example").EntryPoint!.Invoke(null, new object[] { args })!;

    [Fact]
    public void ConvertsAPackageAndKeepsItsGuidsOnASecondRun()
    {
        using var dir = new TempDir();
        var package = TestPackage.Write(dir);
        File.WriteAllText(dir["map.txt"], "system.memory@4.5.4 -> builtin");
        var meta = Path.Combine(dir["upm"], "package.json.meta");

        Assert.Equal(1, Run(package));
        Assert.Equal(0, Run(package, dir["upm"], dir["map.txt"]));
        var firstMeta = File.ReadAllText(meta);
        // Deleting the .meta forces the third run to regenerate it; equal text shows the GUID came
        // from guids.txt.
        File.Delete(meta);
        Assert.Equal(0, Run(package, dir["upm"], dir["map.txt"]));

        Assert.Equal(firstMeta, File.ReadAllText(meta));
        Assert.DoesNotContain("system.memory", File.ReadAllText(Path.Combine(dir["upm"], "package.json")));
    }
}
