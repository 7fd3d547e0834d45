/*
 * Checks that "configure settings" answers with its label and that the settings file's name and
 * contents reach file descriptor 1 itself, which the harness's Console.Out swap does not catch.
 * Descriptor 1 is pointed at a libc pipe only while the phrase is handled, and the pipe is read
 * back through /proc, so the test needs Linux.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace onyx {
    public class NotepadTests {

        [DllImport("libc")]
        static extern int pipe(int[] fds);

        [DllImport("libc")]
        static extern int dup(int fd);

        [DllImport("libc")]
        static extern int dup2(int fd, int fd2);

        [DllImport("libc")]
        static extern int close(int fd);

        [Fact]
        public void ConfigureSettingsOpensTheSettingsFile() {
            using (Onyx onyx = new Onyx().Open()) {
                int[] fds = new int[2];
                pipe(fds);
                int stdout = dup(1);
                dup2(fds[1], 1);
                close(fds[1]);
                String label = onyx.Say("configure settings");
                // With the spare write end closed and fd 1 restored, this process holds no writer,
                // so ReadToEnd below ends instead of blocking.
                dup2(stdout, 1);
                close(stdout);
                using (StreamReader printed = new StreamReader("/proc/self/fd/" + fds[0])) {
                    Assert.Equal("<\"configure\"> onyx settings file", label);
                    Assert.StartsWith("Settings.xml\n<onyx splash=\"0\"", printed.ReadToEnd());
                }
            }
        }
    }
}
