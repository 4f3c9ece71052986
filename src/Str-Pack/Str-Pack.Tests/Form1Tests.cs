/*
 * These tests drive the main window Form1 on the test thread and reach its private fields and
 * handlers through reflection. Each test opens the form and fills the file list through
 * ProcessFiles on a temporary folder. It then either compares the list lines with FilesToPack, or
 * starts WriteStr on its own thread as the save button does and pumps messages until that thread
 * ends. ReadStr parses the written archive so names and contents can be checked byte for byte.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace StrPack.Tests
{
    /// <summary>
    /// Работы главного окна: Form1 показывается под Xvfb, как её открывает Program.Main;
    /// закрытые члены формы вызываются через отражение, как их вызывают её обработчики.
    /// Все проверки в одном классе, чтобы они не шли параллельно.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Only non-public instance members match, so a name that is not found returns null and the
        /// call through it throws NullReferenceException.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The random name keeps each test's files apart; the constructor creates the folder and
        /// Dispose deletes it with everything inside.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Form1 form;

        public Form1Tests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>Форма создаётся и показывается в потоке самой проверки, который затем качает её сообщения.</summary>
        void Open()
        {
            form = new Form1();
            form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Exceptions thrown by the called member come back wrapped in TargetInvocationException.
        /// </summary>
        object Call(string name, params object[] args) => typeof(Form1).GetMethod(name, Private).Invoke(form, args);
        T Get<T>(string name) => (T)typeof(Form1).GetField(name, Private).GetValue(form);
        void Set(string name, object value) => typeof(Form1).GetField(name, Private).SetValue(form, value);
        ListView List => Get<ListView>("ListViewFiles");
        /// <summary>
        /// Item texts are returned in the list's current order.
        /// </summary>
        string[] Lines => List.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

        /// <summary>Папка с файлами, добавленная как после диалога "Добавить папку...".</summary>
        string AddFolder(string name, params string[] files)
        {
            string root = Path.Combine(dir, name);
            foreach (string file in files)
            {
                // Nested names such as sub/y.txt need their directories created before writing.
                // Each file's text is its relative name plus " bytes", so the archive contents can
                // be checked later.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
                File.WriteAllText(Path.Combine(root, file), file + " bytes");
            }
            // The folder is passed as both arguments.
            // AddFolderListsEveryFileBelowItFromTheFolderName shows lines are named from the
            // folder's own name, e.g. a/x.txt.
            Call("ProcessFiles", root, root);
            return root;
        }

        /// <summary>Запускает WriteStr в своём потоке, как ButtonSave_Click после диалога.</summary>
        Thread StartSave(string strPath)
        {
            // The path is set before the thread starts, and the buttons are disabled as during a
            // real save. The thread is stored in the form's thr field, like the handler does.
            Set("StrPath", strPath);
            Call("EnablingButtons", false);
            var thr = new Thread(() => Call("WriteStr"));
            Set("thr", thr);
            thr.Start();
            return thr;
        }

        /// <summary>
        /// This does not throw on timeout; callers assert afterwards. While waiting, it processes
        /// messages, so work the save thread hands to the form can run.
        /// </summary>
        static void Pump(Func<bool> until, double seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!until() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Дожидается конца записи и поручений, что поток оставил форме; запись должна быть прервана.</summary>
        void AssertSaveStopped(Thread thr)
        {
            Pump(() => !thr.IsAlive);
            // Updates posted just before the thread ended may still be queued, so messages are
            // pumped for another half second before the label and buttons are checked.
            Pump(() => false, 0.5);
            Assert.False(thr.IsAlive);
            Assert.Equal("Прервано", Get<Label>("LabelState").Text);
            Assert.Equal("Сохранить...", Get<Button>("ButtonSave").Text);
            Assert.True(Get<Button>("ButtonAddFiles").Enabled);
        }

        [Fact]
        public void StartClearsStatusAndKeepsButtonsAtRightEdgeAfterResize()
        {
            Open();
            Assert.Equal("", Get<Label>("LabelState").Text);
            var button = Get<Button>("ButtonAddFiles");
            // The button's right edge sits 5 pixels inside the client area.
            Assert.Equal(form.ClientSize.Width - 5, button.Right);

            // With a width of 820 the edge must move to 815, and the save button stays aligned
            // with it.
            form.ClientSize = new Size(820, 560);
            Application.DoEvents();
            Assert.Equal(820 - 5, button.Right);
            Assert.Equal(Get<Button>("ButtonSave").Left, button.Left);
        }

        [Fact]
        public void AddFolderListsEveryFileBelowItFromTheFolderName()
        {
            Open();
            AddFolder("a", "x.txt", Path.Combine("sub", "y.txt"));

            // Lines are sorted because their order is not part of the check; separators are the
            // running system's.
            Assert.Equal(new[] { Path.Combine("a", "sub", "y.txt"), Path.Combine("a", "x.txt") }, Lines.OrderBy(l => l));
            Assert.Equal(2, Get<string[]>("FilesToPack").Length);
        }

        [Fact]
        public void CtrlASelectsEveryLine()
        {
            Open();
            AddFolder("a", "1", "2", "3");

            Call("Form1_KeyDown", form, new KeyEventArgs(Keys.Control | Keys.A));

            Assert.Equal(3, List.SelectedItems.Count);
        }

        [Fact]
        public void DeleteKeyAndDeleteButtonRemoveSelectedLinesAndTheirFiles()
        {
            Open();
            AddFolder("a", "1", "2", "3");
            // Both arrays are captured first so the expected survivors can be taken by index.
            string[] files = Get<string[]>("FilesToPack"), lines = Lines;

            List.Items[1].Selected = true;
            Call("Form1_KeyDown", form, new KeyEventArgs(Keys.Delete));
            Assert.Equal(new[] { lines[0], lines[2] }, Lines);
            Assert.Equal(new[] { files[0], files[2] }, Get<string[]>("FilesToPack"));

            List.Items[0].Selected = true;
            Get<Button>("ButtonDelete").PerformClick();
            Assert.Equal(new[] { lines[2] }, Lines);
            Assert.Equal(new[] { files[2] }, Get<string[]>("FilesToPack"));
        }

        [Fact]
        public void DeleteAllEmptiesListAndFiles()
        {
            Open();
            AddFolder("a", "1", "2");

            Get<Button>("ButtonDeleteAll").PerformClick();

            Assert.Empty(Lines);
            Assert.Empty(Get<string[]>("FilesToPack"));
        }

        [Fact]
        public void SaveWritesArchiveAsTheGameReadsItAndSkipsVanishedFiles()
        {
            Open();
            string root = AddFolder("a", "x.txt", Path.Combine("sub", "y.txt"), "gone.txt", "файл.txt");
            File.Delete(Path.Combine(root, "gone.txt"));
            string str = Path.Combine(dir, "out.str");

            var thr = StartSave(str);
            Pump(() => !thr.IsAlive);

            var entries = ReadStr(str);
            // Archive names always use backslashes. gone.txt was listed but deleted before saving,
            // so it is absent. файл.txt checks a non-ASCII name.
            Assert.Equal(new[] { "a\\sub\\y.txt", "a\\x.txt", "a\\файл.txt" }, entries.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("x.txt bytes", entries["a\\x.txt"]);
            Assert.Equal(Path.Combine("sub", "y.txt") + " bytes", entries["a\\sub\\y.txt"]);
            Assert.Equal("Готово!", Get<Label>("LabelState").Text);
            Assert.True(Get<Button>("ButtonAddFiles").Enabled);
            // The skipped file stays listed, so the list and FilesToPack still have equal lengths.
            Assert.Equal(List.Items.Count, Get<string[]>("FilesToPack").Length); // пропущенный файл остаётся в списке
        }

        [Fact]
        public void CancelAndClosingStopARunningSave()
        {
            Open();
            string big = AddFolder("big", "huge.bin");
            using (var fs = File.OpenWrite(Path.Combine(big, "huge.bin")))
                fs.SetLength(1536L << 20); // пишется дольше, чем ждёт проверка
            string str = Path.Combine(dir, "big.str");

            var thr = StartSave(str);
            // This waits until the status shows the data is being written before interfering.
            Pump(() => Get<Label>("LabelState").Text.StartsWith("Пишем файл"));
            List.Items[0].Selected = true;
            Call("Form1_KeyDown", form, new KeyEventArgs(Keys.Delete)); // во время записи список не меняется
            Assert.Single(Lines);
            // Calling the save handler while a save is running cancels it.
            Call("ButtonSave_Click", form, EventArgs.Empty);

            AssertSaveStopped(thr);
            // A cancelled save leaves no archive behind.
            Assert.False(File.Exists(str));

            thr = StartSave(str);
            Pump(() => Get<Label>("LabelState").Text.StartsWith("Пишем файл"));
            // Closing the form must also end the writer, here within 5 seconds.
            form.Close();
            Pump(() => !thr.IsAlive, 5);
            Assert.False(thr.IsAlive);
        }

        [Fact]
        public void WriteErrorStopsSaveAndRestoresButtons()
        {
            Open();
            string root = AddFolder("a", "x.bin");
            File.WriteAllBytes(Path.Combine(root, "x.bin"), new byte[100000]);

            var thr = StartSave("/dev/full"); // каждая запись сюда кончается ошибкой "нет места"
            AssertSaveStopped(thr);

            // The directory нет does not exist, so creating the archive fails at once.
            AssertSaveStopped(StartSave(Path.Combine(dir, "нет", "out.str"))); // файл не создать
            Call("ButtonDeleteAll_Click", form, EventArgs.Empty);
            AddFolder("b", "small.txt");
            AssertSaveStopped(StartSave("/dev/full")); // архив меньше буфера: ошибка только при закрытии
        }

        /// <summary>Читает str-архив, как загрузчик игры: "StOR", смещение таблицы, число файлов, записи, имена.</summary>
        static Dictionary<string, string> ReadStr(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            Assert.Equal("StOR", Encoding.ASCII.GetString(data, 0, 4));
            // The 4-byte value after the signature gives the offset of the table. The table begins
            // with a 4-byte file count.
            int table = BitConverter.ToInt32(data, 4);
            int count = BitConverter.ToInt32(data, table);
            // Each entry takes 12 bytes and the names follow right after the entries. For example,
            // with a count of 3 and the table at T, names start at T + 40.
            int name = table + 4 + 12 * count;
            var entries = new Dictionary<string, string>();
            for (int i = 0; i < count; i++)
            {
                int entry = table + 4 + 12 * i;
                // The first field of an entry must be zero. The field at +4 is the data offset and
                // the one at +8 is the data length.
                Assert.Equal(0, BitConverter.ToInt32(data, entry));
                // Names are zero-terminated in code page 1251 and are read in entry order.
                // Dictionary.Add throws if a name repeats.
                int end = Array.IndexOf(data, (byte)0, name);
                entries.Add(Encoding.GetEncoding(1251).GetString(data, name, end - name),
                    Encoding.ASCII.GetString(data, BitConverter.ToInt32(data, entry + 4), BitConverter.ToInt32(data, entry + 8)));
                name = end + 1;
            }
            // The last name must end exactly at the end of the file, so no bytes may trail.
            Assert.Equal(data.Length, name);
            return entries;
        }
    }
}
