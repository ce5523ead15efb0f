/*
 * Checks the Configuration class against real files: values are read from appSettings, changed or
 * added through the AppSettings dictionary, written back by Update, and then read again.
 */
using System;
using System.IO;
using ApplicationConfiguration;
using Xunit;

public class ConfigurationTests : IDisposable {
    /// <summary>
    /// GetTempFileName creates an empty file, so each test instance gets its own file, and Dispose
    /// deletes it.
    /// </summary>
    readonly string file = Path.GetTempFileName();

    public void Dispose() {
        File.Delete(file);
    }

    [Fact]
    public void ReadTakesEveryKeyAndUpdateWritesChangesBack() {
        File.WriteAllText(file, "<configuration><appSettings><add key=\"Theme\" value=\"Default\"/><add key=\"Width\" value=\"32\"/></appSettings><connectionStrings><add name=\"db\" connectionString=\"x\"/></connectionStrings></configuration>");
        Configuration config = new Configuration(file);
        Assert.Equal("Default", config.AppSettings["Theme"]);
        Assert.Equal("32", config.AppSettings["Width"]);

        config.AppSettings["Width"] = "64";
        // A key and a value full of XML special characters must survive the write and come back
        // unescaped.
        config.AppSettings["<&\">"] = "a < b & \"c\"";
        config.Update();
        Configuration again = new Configuration(file);
        Assert.Equal("Default", again.AppSettings["Theme"]);
        Assert.Equal("64", again.AppSettings["Width"]);
        Assert.Equal("a < b & \"c\"", again.AppSettings["<&\">"]);
        // The connectionStrings section must outlast Update; the space before /> is how the
        // rewritten file spells it.
        Assert.Contains("<connectionStrings><add name=\"db\" connectionString=\"x\" /></connectionStrings>", File.ReadAllText(file));
    }

    [Fact]
    public void WithoutAPathTheConfigBesideTheCallingAssemblyIsRead() {
        string beside = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "NekoWM.Tests.exe.config");
        File.WriteAllText(beside, "<configuration><appSettings><add key=\"Theme\" value=\"Calico\"/></appSettings></configuration>");
        try {
            Assert.Equal("Calico", new Configuration().AppSettings["Theme"]);
        } finally {
            File.Delete(beside);
        }
    }
}
