/*
 * Drives the Frm window through xUnit: each test gets a fresh random temp directory and a new Frm,
 * sets controls found by name, clicks buttons, then checks message texts, output files and control
 * state. Run shows the window modally and answers its dialogs from a 100 ms WinForms Timer that
 * scans Application.OpenForms, so the tests are serialized, as they share that process-wide list
 * and the UI thread. Dispose frees the window and deletes the directory recursively.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using 邮箱地址整理工具;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FrmTests : IDisposable
{
    /// <summary>
    /// A random directory per test instance keeps fixed names such as out.txt from clashing between
    /// tests.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly Frm frm = new Frm();

    // Disposing here keeps a finalizer from shutting down Mono's browser engine while the next
    // test's window is made.
    public void Dispose()
    {
        frm.Dispose();
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Find searches all nested controls; an unknown name throws IndexOutOfRangeException on [0].
    /// </summary>
    T Get<T>(string name) where T : Control => (T)frm.Controls.Find(name, true)[0];

    void Click(string name) => Get<Button>(name).PerformClick();

    string File(string name, params string[] rows)
    {
        string path = Path.Combine(dir, name);
        System.IO.File.WriteAllLines(path, rows);
        return path;
    }

    string[] Read(string name) => System.IO.File.ReadAllLines(Path.Combine(dir, name));

    // Shows the window, as Main does after CheckLicense, and runs act in it. Each dialog it opens
    // is answered in turn: a file dialog gets the next path (null cancels it), a message box is
    // noted and closed on its own thread. The window closes once every path is given and
    // `messages` are seen.
    List<string> Run(Action act, int messages, params string[] paths)
    {
        var seen = new List<string>();
        var answered = new HashSet<Form>();
        var queue = new Queue<string>(paths);
        var end = DateTime.Now.AddSeconds(30);
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // The answered set keeps a dialog that is still closing from being handled a second
            // time on a later tick.
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != frm && !answered.Contains(f));
            // A form with a private msgbox_text field is taken for a message box; any other
            // unanswered form is treated as a file dialog.
            var text = dialog?.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // A file dialog met with an empty queue is left open, so such a run ends only at the
            // 30 second deadline.
            if (dialog != null && (text != null || queue.Count > 0))
            {
                answered.Add(dialog);
                if (text != null) seen.Add((string)text.GetValue(dialog));
                // A null taken from paths cancels its file dialog by closing it, just as a message
                // box is closed.
                string path = text == null ? queue.Dequeue() : null;
                if (path == null) dialog.BeginInvoke(new Action(dialog.Close));
                else
                {
                    // The path is typed into the dialog's editable combo box and accepted with its
                    // default button.
                    dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                    dialog.AcceptButton.PerformClick();
                }
            }
            else if (dialog == null && queue.Count == 0 && seen.Count >= messages || DateTime.Now > end)
            {
                // Because && binds tighter than ||, the deadline alone also ends the run; closing
                // frm returns ShowDialog.
                timer.Stop();
                frm.Close();
            }
        };
        // Starting in Shown lets act click while the window is visible; modal dialogs run nested
        // message loops, so the timer keeps ticking during them.
        frm.Shown += (s, e) => { timer.Start(); act(); };
        frm.ShowDialog();
        return seen;
    }

    [Fact]
    public void StartEndsAtOnceBecauseTheLicenceIsRefused()
    {
        // The built program runs under mono; with the licence refused it must exit on its own
        // within 20 seconds with code 0.
        var start = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "邮箱地址整理工具.exe") + "\"") { UseShellExecute = false });
        Assert.True(start.WaitForExit(20000));
        Assert.Equal(0, start.ExitCode);
    }

    [Fact]
    public void WindowOpensWithItsControlsAndIcon()
    {
        Run(() => { }, 0);
        foreach (string name in new[] { "lstFiles", "btnAdd", "btnDelete", "rdoMerge", "rdoBatch", "txtBatchSize", "chkDistinct", "chkSameDomain",
            "cboDomainMode", "chkHistory", "txtHistoryFile", "btnHistory", "chkBlacklist", "txtBlacklist", "btnStart", "progressBar", "webStats" })
            Assert.Single(frm.Controls.Find(name, true));
        Assert.Equal(16, frm.Icon.Width);
    }

    [Fact]
    public void AddAndDeleteFiles()
    {
        string a = File("a.txt"), b = File("b.txt");
        var files = Get<ListBox>("lstFiles");
        Run(() =>
        {
            Click("btnAdd");
            Click("btnAdd");
            // The two clicks take the queued paths a then b in order.
            Assert.Equal(new object[] { a, b }, files.Items.Cast<object>());
            // Nothing is selected yet, so this delete leaves both items.
            Click("btnDelete");
            Assert.Equal(2, files.Items.Count);
            files.SelectedIndex = 0;
            Click("btnDelete");
        }, 0, a, b);
        Assert.Equal(new object[] { b }, files.Items.Cast<object>());
    }

    [Fact]
    public void BatchSizeTakesOnlyDigitsAndBackspace()
    {
        var box = Get<TextBox>("txtBatchSize");
        var onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
        // Each pair gives a key and whether it is accepted; invoking the protected OnKeyPress
        // raises the box's KeyPress handlers.
        foreach (var (c, taken) in new[] { ('7', true), ('\b', true), ('a', false), ('.', false) })
        {
            var e = new KeyPressEventArgs(c);
            onKeyPress.Invoke(box, new object[] { e });
            Assert.Equal(taken, !e.Handled);
        }
        // With the last argument true one dot is allowed: "12" takes it, "1.2" already has one.
        Assert.True(Frm.OnlyNum('.', "12", true));
        Assert.False(Frm.OnlyNum('.', "1.2", true));
    }

    [Fact]
    public void HistoryButtonPicksTheFile()
    {
        string history = File("history.txt");
        Run(() => Click("btnHistory"), 0, history);
        Assert.Equal(history, Get<TextBox>("txtHistoryFile").Text);
    }

    [Fact]
    public void StartChecksItsSettingsStopsOnCancelAndReportsAFailedRun()
    {
        // The first four clicks each stop at one check in order; the fifth opens the save dialog,
        // which the null cancels without a message; the sixth, with "2a", gets out.txt and reports
        // a failure, making five messages.
        var seen = Run(() =>
        {
            Click("btnStart");
            Get<ListBox>("lstFiles").Items.Add(File("a.txt", "a@b.com"));
            Get<CheckBox>("chkHistory").Checked = true;
            Click("btnStart");
            Get<CheckBox>("chkHistory").Checked = false;
            Get<CheckBox>("chkBlacklist").Checked = true;
            Click("btnStart");
            Get<CheckBox>("chkBlacklist").Checked = false;
            Get<RadioButton>("rdoBatch").Checked = true;
            Click("btnStart");
            Get<TextBox>("txtBatchSize").Text = "2";
            Click("btnStart");
            Get<TextBox>("txtBatchSize").Text = "2a";
            Click("btnStart");
        }, 5, null, Path.Combine(dir, "out.txt"));
        Assert.Equal(new[] { "至少选择1个文件", "已开启历史记录过滤，请选择历史记录文件", "已开启域名黑名单，请设置域名黑名单", "已开启分批，请设置分批数量" }, seen.Take(4));
        Assert.StartsWith("整理失败", seen[4]);
        Assert.True(Get<Button>("btnStart").Enabled);
        // Only a.txt remains, so the failed run left no output file behind.
        Assert.Single(Directory.GetFiles(dir));
    }

    [Fact]
    public void MergeRunFiltersIntoOneFileAndSetsGmailApart()
    {
        Get<ListBox>("lstFiles").Items.Add(File("a.txt", "Ann@A.com", "ann@a.com", "no address", "old@a.com", "x@black.com", "y@grey.org"));
        Get<ListBox>("lstFiles").Items.Add(File("b.txt", "bob@b.com", "Carol@Gmail.com"));
        Get<CheckBox>("chkDistinct").Checked = true;
        Get<CheckBox>("chkHistory").Checked = true;
        Get<TextBox>("txtHistoryFile").Text = File("history.txt", "Old@A.com ");
        Get<CheckBox>("chkBlacklist").Checked = true;
        Get<TextBox>("txtBlacklist").Text = "@Black.com; grey.org";
        // Stale content here must be replaced, not appended to.
        File("out谷歌.txt", "stale@a.com");
        // Cross-thread control access now throws, so the run's progress and result must reach the
        // controls on the UI thread.
        Control.CheckForIllegalCrossThreadCalls = true;
        var seen = Run(() => Click("btnStart"), 1, Path.Combine(dir, "out.txt"));
        Assert.Equal(new[] { "整理完成" }, seen);
        Assert.Equal(new[] { "ann@a.com", "ann@a.com", "bob@b.com" }, Read("out.txt"));
        Assert.Equal(new[] { "carol@gmail.com" }, Read("out谷歌.txt"));
        Assert.Equal(100, Get<ProgressBar>("progressBar").Value);
        Assert.True(Get<Button>("btnStart").Enabled);
    }

    [Fact]
    public void BatchRunGroupsSameDomainAndSplits()
    {
        Get<ListBox>("lstFiles").Items.Add(File("a.txt", "a@x.com", "b@y.com", "c@x.com", "d@y.com", "e@gmail.com"));
        Get<RadioButton>("rdoBatch").Checked = true;
        Get<TextBox>("txtBatchSize").Text = "2";
        Get<CheckBox>("chkSameDomain").Checked = true;
        Get<ComboBox>("cboDomainMode").SelectedIndex = 1;
        // out1.txt already holds a line that the batch run must replace.
        File("out1.txt", "stale@a.com");
        Run(() => Click("btnStart"), 1, Path.Combine(dir, "out.txt"));
        // With size 2 and same-domain grouping, the two x.com addresses form batch 1, the y.com
        // pair batch 2, and the Gmail address batch 3.
        Assert.Equal(new[] { "a@x.com", "c@x.com" }, Read("out1.txt"));
        Assert.Equal(new[] { "b@y.com", "d@y.com" }, Read("out2.txt"));
        Assert.Equal(new[] { "e@gmail.com" }, Read("out3.txt"));
    }
}
