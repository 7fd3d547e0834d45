/*
 * Exercises voice commands end to end through the harness, checking the panel label, what is
 * spoken and what is saved to Settings.xml: splash then panel, disable and enable, fading, time
 * and date formats, launching browser and chat through the recorder script, and the modes
 * attribute for dictation and debug.
 */
using System;
using System.Drawing;
using Xunit;

namespace onyx {
    public class VoiceTests {

        [Fact]
        public void SplashThenPanel() {
            using (Onyx onyx = new Onyx()) {
                Assert.True(onyx.form.Visible);
                Assert.Null(onyx.form.cpanel);
                onyx.phrases.lines.Add("time");
                // Waits only until the listener thread has taken the phrase, not until it is
                // handled.
                onyx.Pump(() => onyx.phrases.lines.Count == 0);
                onyx.Open();
                Assert.False(onyx.form.Visible);
                Assert.Equal(new Point(0, 0), onyx.form.cpanel.Location);
            }
        }

        [Fact]
        public void DisableIgnoresAllButEnable() {
            using (Onyx onyx = new Onyx().Open()) {
                Assert.Equal("<\"disable\"> onyx disabled", onyx.Say("disable"));
                Assert.Equal("awnicks disabled", onyx.spoken.ToString().Trim());
                // Say blanks the label first, so getting the disable text back shows the command
                // was answered with it rather than run.
                Assert.Equal("<\"disable\"> onyx disabled", onyx.Say("time"));
                // Compared without Trim: nothing at all was spoken.
                Assert.Equal("", onyx.spoken.ToString());
                Assert.Equal("<\"enable\"> onyx enabled", onyx.Say("enable"));
                Assert.StartsWith("<\"time\">", onyx.Say("time"));
            }
        }

        [Fact]
        public void HideAndShowFadeThePanel() {
            using (Onyx onyx = new Onyx().Open()) {
                Assert.Equal("<\"hide\">", onyx.Say("hide"));
                // The fade is taken as finished once timer2 is off; the panel ends fully
                // transparent, then back at 0.9 or more.
                onyx.Pump(() => !onyx.form.timer2.Enabled);
                Assert.Equal(0, onyx.form.cpanel.Opacity);
                Assert.Equal("<\"show\">", onyx.Say("show"));
                onyx.Pump(() => !onyx.form.timer2.Enabled);
                Assert.True(onyx.form.cpanel.Opacity >= 0.9);
            }
        }

        [Fact]
        public void TimeIn12And24HoursIsConfiguredAndSaved() {
            using (Onyx onyx = new Onyx().Open()) {
                // Twelve-hour form has one or two hour digits plus am or pm; the 24-hour form
                // below has two hour digits and no suffix.
                Assert.Matches("^<\"time\"> the current time is \\d{1,2}:\\d\\d (am|pm)$", onyx.Say("time"));
                Assert.Equal("<\"configure\"> setting time format to 24-hour format", onyx.Say("configure time twenty four hour"));
                Assert.Equal("24", onyx.Setting("/onyx/time/@format"));
                Assert.Matches("^<\"time\"> the current time is \\d\\d:\\d\\d$", onyx.Say("time"));
                Assert.Equal("<\"time\"> time format set to 24-hour format", onyx.Say("time format"));
            }
        }

        [Fact]
        public void InternetStartsAndDirectsTheBrowser() {
            using (Onyx onyx = new Onyx(browser: true).Open()) {
                Assert.Equal("<\"internet\"> web browser starting", onyx.Say("internet"));
                // The recorder ran with no arguments, so its trimmed output is empty.
                Assert.Equal("", onyx.Ran());
                // The trailing please is dropped, the label's quote is left open, and the browser
                // receives only example.com.
                Assert.Equal("<\"internet\"> web browser directing to \"http://example.com", onyx.Say("please go to example.com please"));
                Assert.Equal("example.com", onyx.Ran());
                Assert.Equal("web browser directing to example.com", onyx.spoken.ToString().Trim());
            }
        }

        [Fact]
        public void InternetWithoutBrowserIsUndefined() {
            using (Onyx onyx = new Onyx().Open()) {
                // The browser path is the text null by default, so the browse phrase is refused
                // and the refusal spoken.
                Assert.Equal("<\"internet\"> web browser undefined", onyx.Say("browse to example.com"));
                Assert.Equal("cannot start web browser", onyx.spoken.ToString().Trim());
            }
        }

        [Fact]
        public void ChatStartsTheClient() {
            using (Onyx onyx = new Onyx().Open()) {
                Assert.Equal("<\"chat\"> chat client starting", onyx.Say("chat"));
                Assert.Equal("", onyx.Ran());
            }
        }

        [Fact]
        public void DateFormatIsSetAndSaved() {
            using (Onyx onyx = new Onyx().Open()) {
                String[] months = { "january", "february", "march", "april", "may", "june", "july", "august", "september", "october", "november", "december" };
                DateTime now = DateTime.Now;
                // Default %Y% %M% %D% format gives year, lower-case month name, then the day
                // without a leading zero.
                Assert.Equal("<\"date\"> the current date is " + now.Year + " " + months[now.Month - 1] + " " + now.Day, onyx.Say("date"));
                // Set up before Say so Yes is clicked while Say pumps, confirming the
                // day-month-year order.
                onyx.Answer("Yes");
                Assert.Equal("<\"date\"> date format set to DAY MONTH YEAR", onyx.Say("date format"));
                Assert.Equal("%D% %M% %Y%", onyx.Setting("/onyx/date/@format"));
                Assert.Equal("<\"date\"> the current date is " + now.Day + " " + months[now.Month - 1] + " " + now.Year, onyx.Say("date"));
            }
        }

        [Fact]
        public void DictateOffSilencesAndIsSaved() {
            using (Onyx onyx = new Onyx().Open()) {
                Assert.Equal("<\"dictate\"> dictation mode off", onyx.Say("dictate off"));
                // Dictation off empties the modes attribute and silences the next command; turning
                // it on restores the harness default.
                Assert.Equal("", onyx.Setting("/onyx/@modes"));
                onyx.Say("time");
                Assert.Equal("", onyx.spoken.ToString());
                Assert.Equal("<\"dictate\"> dictation mode on", onyx.Say("dictate on"));
                Assert.Equal("dictation mode on", onyx.spoken.ToString().Trim());
                Assert.Equal(".{656}", onyx.Setting("/onyx/@modes"));
            }
        }

        [Fact]
        public void DebugOffIsSaved() {
            using (Onyx onyx = new Onyx(".{656}.{101}").Open()) {
                // Clicks an OK button when one appears; debug off strips the trailing .{101}
                // segment, leaving the default.
                onyx.Answer("OK");
                Assert.Equal("<\"debug\"> debugging mode off", onyx.Say("debug off"));
                Assert.Equal(".{656}", onyx.Setting("/onyx/@modes"));
            }
        }
    }
}
