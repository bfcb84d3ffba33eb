/*
 * Each test gets a new temp folder, named in EPM_HOST_DIR, and a cleared registry key before
 * DMC_Form runs on an STA thread. Tests seed files and settings before Start, then drive the form
 * through Ui, Raise and Item by reflection on its private members. They read results back with
 * Read, Policy and WaitFor. Dispose closes the form, waits for its thread and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ePower_DMC;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs DMC_Form on its own UI thread against a fresh folder of the Windows stand-in's state.
class Host : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "epm-test-" + Guid.NewGuid().ToString("N"));
    public DMC_Form Form;
    public Thread UiThread;

    public Host()
    {
        Directory.CreateDirectory(Dir);
        // The variable and the registry key are shared by the whole process, which is why the
        // assembly attribute turns off parallel tests.
        Environment.SetEnvironmentVariable("EPM_HOST_DIR", Dir);
        // Passing false means an absent key raises no error, so settings from an earlier test
        // never carry over.
        Registry.CurrentUser.DeleteSubKeyTree("Software\\ePower_DMC", false);
    }

    public void Write(string file, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, file)));
        File.WriteAllText(Path.Combine(Dir, file), text);
    }

    public string Read(string file)
    {
        string path = Path.Combine(Dir, file);
        // A file the program never wrote reads as an empty string.
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    // The bytes of a stored scheme's "power" or "processor" policy, and a 32-bit word written into one.
    public byte[] Policy(int scheme, string name)
    {
        // The scheme file must hold a line starting with name=, otherwise line is null.
        string line = Array.Find(Read("schemes/" + scheme).Split('\n'), l => l.StartsWith(name + "="));
        return Hex(line.Substring(name.Length + 1));
    }

    public static byte[] Hex(string hex)
    {
        hex = hex.Trim();
        // Each byte takes two hex digits, so "0a1b" gives 10 and 27, and an odd trailing digit is
        // dropped.
        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
        return bytes;
    }

    // The icon the tray shows now.
    public object TrayIcon()
    {
        object trayIcon = Field("notifyIconEx_TrayIcon");
        return trayIcon.GetType().GetProperty("Icon").GetValue(trayIcon);
    }

    public void SetPolicyWord(int scheme, string name, int offset, int value)
    {
        byte[] bytes = Policy(scheme, name);
        // The value is written little-endian at offset, so 300 at 32 sets bytes 32 to 35 to 2c 01
        // 00 00.
        BitConverter.GetBytes(value).CopyTo(bytes, offset);
        string[] lines = Read("schemes/" + scheme).Split('\n');
        int i = Array.FindIndex(lines, l => l.StartsWith(name + "="));
        // The bytes are written back as lowercase hex without dashes, the form Hex reads.
        lines[i] = name + "=" + BitConverter.ToString(bytes).Replace("-", "").ToLower();
        Write("schemes/" + scheme, string.Join("\n", lines));
    }

    public void Setting(string subKey, string name, int value)
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\ePower_DMC" + subKey))
            key.SetValue(name, value);
    }

    public void Start()
    {
        ManualResetEvent loaded = new ManualResetEvent(false);
        Exception failure = null;
        UiThread = new Thread(() =>
        {
            try
            {
                Form = new DMC_Form();
                // Load is hooked before Run, so the wait below ends once the form loads or once
                // construction throws.
                Form.Load += (s, e) => loaded.Set();
                Application.Run(Form);
            }
            catch (Exception e)
            {
                failure = e;
                loaded.Set();
            }
        });
        UiThread.SetApartmentState(ApartmentState.STA);
        UiThread.Start();
        Assert.True(loaded.WaitOne(30000), "the form did not load");
        // An exception from the constructor or from Run is reported here instead of being lost on
        // the UI thread.
        Assert.Null(failure);
    }

    public void Ui(Action action)
    {
        Form.Invoke(action);
    }

    public object Field(string name)
    {
        return typeof(DMC_Form).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
    }

    public MenuItem Item(string name)
    {
        return (MenuItem)Field(name);
    }

    // An event handler of the form, as its component raises it.
    public void Raise(string handler)
    {
        Ui(() => typeof(DMC_Form).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Form, new object[] { null, EventArgs.Empty }));
    }

    public static bool WaitFor(Func<bool> condition, int ms = 15000)
    {
        // The condition is polled every 100 ms and checked once more after the deadline.
        for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < ms; Thread.Sleep(100))
            if (condition())
                return true;
        return condition();
    }

    // The stand-in's command, as a user playing the OS runs it.
    public void Command(string arguments)
    {
        using (Process command = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "epm-host"), arguments) { UseShellExecute = false }))
            command.WaitForExit();
    }

    public void Dispose()
    {
        if (Form != null && !Form.IsDisposed)
            Ui(() => Form.Close());
        // The join waits up to 10 seconds for Application.Run to return after the close.
        if (UiThread != null)
            UiThread.Join(10000);
        // The module's monitor thread may still be writing the stand-in's defaults: try again.
        for (int i = 0; ; i++)
            try { Directory.Delete(Dir, true); break; }
            catch (IOException) when (i < 20) { Thread.Sleep(100); }
    }
}
