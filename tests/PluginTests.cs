/*
 * Checks that plug-ins are listed in the settings' plugins element as name:selector pairs, that
 * the echo plug-in answers its command, that entries whose file is gone are dropped, and that
 * "plugs" registers newly added plug-ins.
 */
using System;
using System.IO;
using Xunit;

namespace onyx {
    public class PluginTests {

        [Fact]
        public void PluginIsRegisteredAndAnswersItsCommand() {
            using (Onyx onyx = new Onyx(plugin: true, path: "./plugins").Open()) {
                Assert.Equal("echo:9", onyx.Setting("/onyx/plugins"));
                Assert.Equal("<plug \"echo\" v.1.0 by onyx>", onyx.Say("echo hello world"));
                Assert.Equal("hello world", onyx.spoken.ToString().Trim());
            }
        }

        [Fact]
        public void PluginWhoseFileIsGoneIsDropped() {
            using (Onyx onyx = new Onyx(plugins: "myecho:3;gone:7").Open()) {
                Assert.Equal("", onyx.Setting("/onyx/plugins"));
            }
            using (Onyx onyx = new Onyx(plugins: "myecho:3", plugin: true).Open()) {
                Assert.Equal("echo:9", onyx.Setting("/onyx/plugins"));
                File.Delete(Path.Combine("plugins", "echo.dll"));
                onyx.Say("plugs");
                Assert.Equal("", onyx.Setting("/onyx/plugins"));
                // Queued without waiting; Say clears the label before pumping, so getting the time
                // label shows "echo hello" set no label once the dll was deleted.
                onyx.phrases.lines.Add("echo hello");
                Assert.StartsWith("<\"time\">", onyx.Say("time"));
            }
        }

        [Fact]
        public void PlugsRegistersAnAddedPlugin() {
            using (Onyx onyx = new Onyx().Open()) {
                onyx.Plug();
                // Only echo is registered afterwards, not the copied interop library or the text
                // file in plugins.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Interop.SpeechLib.dll"), Path.Combine("plugins", "Interop.SpeechLib.dll"));
                File.WriteAllText(Path.Combine("plugins", "echo.dll.txt"), "notes");
                Assert.Equal("<\"plugs\"> reloading onyx plugs", onyx.Say("plugs"));
                Assert.Equal("echo:9", onyx.Setting("/onyx/plugins"));
                Assert.Equal("<plug \"echo\" v.1.0 by onyx>", onyx.Say("echo again"));
            }
        }
    }
}
