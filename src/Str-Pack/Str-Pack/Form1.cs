/*
 * Builds an archive from a list of files the user picks. File and folder dialogs add entries to
 * FilesToPack, which stays index-aligned with ListViewFiles, and Save starts WriteStr on a worker
 * thread. WriteStr writes four header bytes, a 4-byte total size, the raw file contents back to
 * back, a 4-byte file count, a 12-byte table entry per file and then zero-terminated names, using
 * WriteHexBytes for every 4-byte number. During a write the add and delete buttons are disabled
 * and ButtonSave acts as cancel. The worker reaches controls only through the Invoke-marshaling
 * helpers near the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.IO;
namespace StrPack
{
    /// <summary>
    /// Основной класс программы.
    /// Основная форма выполнения всех событий.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Файлы для упаковки в str-архив.
        /// Содержит в себе имена файлов с путями через "//" после основного пути 
        /// (папка //: /2/file.txt - те файлы, которые лежали в папке 2; остальные [2/file.txt] только из любой папки)
        /// </summary>
        private string[] FilesToPack = new string[] { };
        /// <summary>
        /// Путь к создаваемому str-файлу.
        /// </summary>
        private string StrPath;
        /// <summary>
        /// Поток записи str-файла.
        /// </summary>
        Stream sw;
        /// <summary>
        /// Вторичный поток, в котором выполняется основная работа.
        /// </summary>
        Thread thr;

        /// <summary>
        /// Основной конструктор программы.
        /// </summary>
        public Form1()
        {
            // Creates the controls and wires their handlers; every other member reads these
            // controls, so this has to run first.
            InitializeComponent();
        }

        /// <summary>
        /// Событие загрузки программы.
        /// Событие – Load главной формы.
        /// Очищает статусную строку и вызывает событие DrawForm.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Clears the designer placeholder text so the status line starts empty.
            LabelState.Text = "";
            DrawForm();
        }

        /// <summary>
        /// Событие прорисовки формы.
        /// Событие – Resize, Load главной формы.
        /// Если окно меньше допустимых размеров, выводится на экран хотя бы его часть.
        /// Если какие-то кнопки перекрываются, сдвигает их.
        /// </summary>
        private void DrawForm()
        {
            // The right-hand column of buttons starts 5 pixels from the top and right edges, and
            // each button sits 5 pixels below the previous one.
            ButtonAddFiles.Top = 5;
            ButtonAddFiles.Left = ClientSize.Width - 5 - ButtonAddFiles.Width;

            ButtonAddFolder.Left = ButtonAddFiles.Left;
            ButtonAddFolder.Top = ButtonAddFiles.Top + ButtonAddFiles.Height + 5;

            ButtonDelete.Left = ButtonAddFiles.Left;
            ButtonDelete.Top = ButtonAddFolder.Top + ButtonAddFolder.Height + 5;

            ButtonDeleteAll.Left = ButtonDelete.Left;
            ButtonDeleteAll.Top = ButtonDelete.Top + ButtonDelete.Height +5;

            ListViewFiles.Location = new Point(5, 5);
            // Subtracting 15 leaves 5-pixel gaps left of the list, between list and buttons, and
            // right of the buttons. With the designer's 632-wide client area and 150-wide buttons,
            // the buttons sit at x = 477 and the list is 467 wide.
            ListViewFiles.Width = ClientSize.Width - 15 - ButtonAddFiles.Width;

            LabelCopyright.Left = ClientSize.Width - 5 - LabelCopyright.Width;
            LabelCopyright.Top = ClientSize.Height - 5 - LabelCopyright.Height;

            ProgressBar1.Location = new Point(5, LabelCopyright.Top - 5 - ProgressBar1.Height);
            ProgressBar1.Width = ClientSize.Width - 10;

            LabelState.Location = new Point(5, ProgressBar1.Top - 5 - LabelState.Height);

            ButtonSave.Location = new Point(ButtonAddFiles.Left, LabelState.Top - 5 - ButtonSave.Height);

            // Set last because it depends on LabelState.Top computed above; the list ends 5 pixels
            // above the status label.
            ListViewFiles.Height = LabelState.Top - 10;
        }
        /// <summary>
        /// Процедура записи файла str.
        /// Принимает список файлов для добавления в str-архив (FilesToPack), и путь к файлу (StrPath).
        /// </summary>
        private void WriteStr()
        {
            ChangingText(LabelState, "Приготавливаемся...");
            string[] FilesToPack = (string[])this.FilesToPack.Clone(); /// Своя копия: пропущенные файлы остаются в списке окна
            // For files of 10 and 20 bytes this ends at 8 + 10 + 20 = 38.
            int HexCount = 8; /// Общий размер всех байтов (в том числе и первых, отвечающих за HEX-файлов)
            int FileCount = FilesToPack.Length;
            /// Посчитаем общее количество байт в файлах, и размер всех полей
            /// для добавления в первое поле STR.
            int[] BytesCount = new int[FileCount];
            for (int id = 0; id < FileCount; id++)
            {
                FileStream fs = null;

                /// Пробуем открыть файл. Если у нас это не получается,
                /// мы просто пропускаем его, исключая его из общего обработанного списка.
                try
                {
                    // Entries join a folder and the archive name with "//"; swapping that for the
                    // separator rebuilds the disk path, e.g. C:\data//pack\a.txt opens
                    // C:\data\pack\a.txt.
                    fs = File.OpenRead(FilesToPack[id].Replace("//", Path.DirectorySeparatorChar.ToString()));

                    // Convert.ToInt32 throws for lengths above int.MaxValue, which lands in the
                    // catch below and drops the file like an unreadable one.
                    BytesCount[id] = Convert.ToInt32(fs.Length);

                    HexCount += Convert.ToInt32(fs.Length);
                }
                catch
                {
                    // BytesCount loses its last slot, which is still unfilled, and the later names
                    // shift left by one. id-- then re-reads the entry that moved into this index.
                    // With three files and the second unreadable, FileCount ends at 2 and
                    // BytesCount holds the sizes of the first and third.
                    Array.Resize(ref BytesCount, BytesCount.Length - 1);
                    FileCount--;
                    for (int i = id + 1; i < FilesToPack.Length; i++)
                    {
                        FilesToPack[i - 1] = FilesToPack[i];
                    }
                    Array.Resize(ref FilesToPack, FilesToPack.Length - 1);
                    id--;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                }
            }
            // One step after the header, one per file, one after the table and one after the names
            // gives FileCount + 3 steps, with the designer's Step of 1.
            SettingMaximum(FileCount + 3);

            // If the target cannot be created, the UI is restored and the worker aborts itself
            // before anything is written.
            try { sw = File.Open(StrPath, FileMode.Create); }
            catch { ChangingText(LabelState, "Прервано"); ChangingText(ButtonSave, "Сохранить..."); EnablingButtons(true); thr.Abort(); }
            // The using block disposes sw when the block is left.
            using (sw)
            {
                try
                {
	                ///Запись заголовка - 4 байта - StOR
	                sw.Write(new byte[] { 83, 116, 79, 82 }, 0, 4);
                } catch { ChangingText(LabelState, "Прервано"); ChangingText(ButtonSave, "Сохранить..."); EnablingButtons(true); thr.Abort(); }
	            /// Запись приблизительного размера в 4-х байтовой системе.
	            WriteHexBytes(HexCount);

	            // First progress step, after the header and the size field.
	            PerformingStep();
	            for (int id = 0; id < FileCount; id++)
	            {
		            // The status shows the part after the last "//", which is the name the file
		            // gets inside the archive.
		            string[] FilePaths = FilesToPack[id].Split(new string[] { "//"}, StringSplitOptions.RemoveEmptyEntries);
		            ChangingText(LabelState, "Пишем файл " + FilePaths[FilePaths.Length - 1] + "...");

		            FileStream fs = null;

		            ///Пробуем открыть файл. Если у нас это не получается,
		            ///мы просто пропускаем его.

		            try
		            {
			            // The file is reopened because the first pass closed it; if that fails the
			            // file is skipped without a progress step.
			            fs = File.OpenRead(FilesToPack[id].Replace("//", Path.DirectorySeparatorChar.ToString()));
		            }
		            catch
		            {
			            continue;
		            }


		            ///Запись остальных файлов.

                    int BytesRead = 0;
                    // Copies one byte at a time; ReadByte returns -1 only at end of stream, so
                    // every other value fits in a byte.
                    while ((BytesRead = fs.ReadByte()) != -1)
		            {
                        try
                        {
                            sw.WriteByte(Convert.ToByte(BytesRead));
                        } catch { ChangingText(LabelState, "Прервано"); ChangingText(ButtonSave, "Сохранить..."); EnablingButtons(true); thr.Abort(); }
		            }
                    fs.Close();

		            PerformingStep();
	            }
	            ChangingText(LabelState, "Завершаем...");
	            /// Запись количества файлов в 4-х байтовой системе.
	            WriteHexBytes(FileCount);
	            /// Запись дополнительных байтов + точнго размера.
	            int CurrentOffset = 8;
	            // Each table entry is four zero bytes, the offset, then the size. Offsets start at
	            // 8, where data begins after the header and size field, and grow by each size, so
	            // sizes 10 and 20 give offsets 8 and 18.
	            for (int id = 0; id < FileCount; id++)
	            {
		            sw.WriteByte(0);
		            sw.WriteByte(0);
		            sw.WriteByte(0);
		            sw.WriteByte(0);

		            try
		            {
			            WriteHexBytes(CurrentOffset);
			            WriteHexBytes(BytesCount[id]);
		            } catch { ChangingText(LabelState, "Прервано"); ChangingText(ButtonSave, "Сохранить..."); EnablingButtons(true); thr.Abort(); }
		            CurrentOffset += BytesCount[id];
	            }

	            PerformingStep();
	            /// Запись имен файлов.
	            for (int id = 0; id < FileCount; id++)
	            {
		            // Takes the archive name after the last "//" and writes it with backslashes,
		            // whatever the platform separator is.
		            string[] FilePaths = FilesToPack[id].Split(new string[] { "//"}, StringSplitOptions.RemoveEmptyEntries);
		            FilePaths[FilePaths.Length - 1] = FilePaths[FilePaths.Length - 1].Replace(Path.DirectorySeparatorChar, '\\');

		            // One byte per character, since each character is encoded on its own and only
		            // its first byte is kept; a 0 byte follows each name.
		            byte[] buffer = new byte[FilePaths[FilePaths.Length - 1].Length];
		            for (int j = 0; j < FilePaths[FilePaths.Length - 1].Length; j++)
		            {
			            buffer[j] = System.Text.Encoding.GetEncoding(1251).GetBytes(FilePaths[FilePaths.Length - 1].Substring(j, 1))[0]; /// Имена в кодировке русской Windows (1251)
		            }
                    try
                    {
                        sw.Write(buffer, 0, buffer.Length);
                        sw.WriteByte(0);
                    }
                    catch { ChangingText(LabelState, "Прервано"); ChangingText(ButtonSave, "Сохранить..."); EnablingButtons(true); thr.Abort(); }
	            }

	            PerformingStep();
	            ChangingText(LabelState, "Готово!");
                try { sw.Close(); }
                catch { ChangingText(LabelState, "Прервано"); ChangingText(ButtonSave, "Сохранить..."); EnablingButtons(true); thr.Abort(); }
            }
            // On the success path the button gets its save caption back, the buttons are
            // re-enabled and the worker ends by aborting itself.
            ChangingText(ButtonSave, "Сохранить...");
            EnablingButtons(true);
            thr.Abort();
        }
        /// <summary>
        /// Преобразует 10-теричное число в 16-ричную систему и пишет в поток.
        /// Принимает целочисленное число.
        /// </summary>
        /// <param name="DecToHex"></param>
        private void WriteHexBytes(int DecToHex)
        {
            // Writes the value as four bytes, least significant first, by way of its hex text. 300
            // gives "12C", which is padded to "0000012C", split into 00 00 01 2C and reversed to
            // 2C 01 00 00. A negative int formats as eight digits of its two's complement and is
            // written the same way.
            string HexString = DecToHex.ToString("X");
            /// Максимально - 8. Если больше, то тут есть какая-то ошибка.
            if (HexString.Length > 8)
                return;
            while (HexString.Length < 8)
            {
                HexString = "0" + HexString;
            }
            string[] Hex = new string[4];
            for (int i = 0; i < 4; i++)
            {
                Hex[i] = HexString.Substring(i * 2, 2);
            }
            /// Нужно перевернуть, чтобы его правильно записать.
            Array.Reverse(Hex);
            for (int i = 0; i < Hex.Length; i++)
            {
                try
                {
                    sw.WriteByte(byte.Parse(Hex[i], System.Globalization.NumberStyles.HexNumber));
                }
                catch { }
            }
        }

        /// <summary>
        /// Событие нажатия клавиши на клавиатуре.
        /// Событие – KeyDown главной формы.
        /// Вызывает событие удаления файла из списка.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set on the form, so these keys reach it before the focused control.
            if (e.KeyCode == Keys.Delete && ButtonDelete.Enabled) // кнопки выключены, пока идёт запись
            {
                DeleteItems();
            } else if (e.Control == true)
            {
                if (e.KeyCode == Keys.A)
                {
                    // Ctrl+A focuses the list and selects every item, so a following Delete
                    // removes them all.
                    ListViewFiles.Focus();
                    foreach (ListViewItem itm in ListViewFiles.Items)
                    {
                        itm.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Событие кнопки "Добавить файлы...".
        /// Событие – Click главной формы.
        /// Выбор новых файлов, и их добавление.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonAddFiles_Click(object sender, EventArgs e)
        {
            OpenFileDialog OFD = new OpenFileDialog();
            OFD.RestoreDirectory = true;
            OFD.Title = "Добавить файл...";
            OFD.Multiselect = true;

            if (OFD.ShowDialog() == DialogResult.OK)
            {
                // New paths are appended after the existing ones and list items are added in the
                // same order. This keeps FilesToPack[i] paired with ListViewFiles.Items[i], and
                // DeleteItems depends on that pairing.
                int CountFilesToPack = FilesToPack.Length;
                Array.Resize(ref FilesToPack, FilesToPack.Length + OFD.FileNames.Length);
                for (int i = 0; i < OFD.FileNames.Length; i++)
                {
                    // Rebuilds the path with "//" before the file name, so only the bare name goes
                    // into the archive: C:\a\b.txt becomes C:\a//b.txt.
                    string[] PathParts = OFD.FileNames[i].Split(Path.DirectorySeparatorChar);
                    string PathToPack = PathParts[0];
                    for (int j = 1; j < PathParts.Length - 1; j++)
                    {
                        PathToPack += Path.DirectorySeparatorChar + PathParts[j];
                    }
                    PathToPack += "//" + PathParts[PathParts.Length - 1];
                    FilesToPack[CountFilesToPack + i] = PathToPack;

                    ListViewFiles.Items.Add(PathParts[PathParts.Length - 1]);
                }
            }
        }

        /// <summary>
        /// Событие кнопки "Добавить папку...".
        /// Событие – Click главной формы.
        /// Выбор новых папок, и их добавление.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonAddFolder_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog FBD = new FolderBrowserDialog();
            FBD.Description = "Выберите папку для добавления.\n\nПримечание: папка добавляется вместе со всем содержимым";
            FBD.ShowNewFolderButton = true;

            if (FBD.ShowDialog() == DialogResult.OK)
            {
                // The selected folder is both the place to start and the root whose parent is cut
                // from the stored names.
                ProcessFiles(FBD.SelectedPath, FBD.SelectedPath);
            }
        }

        /// <summary>
        /// Событие кнопки "Удалить выбранное".
        /// Событие - Click главной формы.
        /// Удаление выбранных файлов.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonDelete_Click(object sender, EventArgs e)
        {
            DeleteItems();
            LabelState.Text = "";
        }

        /// <summary>
        /// Событие кнопки "Удалить все".
        /// Событие - Click главной формы.
        /// Удаление всех файлов.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonDeleteAll_Click(object sender, EventArgs e)
        {
            ListViewFiles.Items.Clear();
            FilesToPack = new string[] { };
            LabelState.Text = "";
        }

        /// <summary>
        /// Событие кнопки "Сохранить...".
        /// Событие - Click главной формы.
        /// Вызывает диалог сохранения файла и 
        /// изменяет вид кнопки на "Отмена".
        /// Если "Отмена", завершает запись файла, удаляет его и меняет вид кнопки.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Параметры события.</param>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            // While a write runs, this button acts as Cancel. It closes the stream, aborts the
            // worker, tries to delete the partly written file and restores the UI.
            if (thr != null)
            {
                if (thr.IsAlive) {

                if (sw != null)
                {
                    sw.Close();
                }
                thr.Abort();
                try
                {
                    File.Delete(StrPath);
                } catch { }
                ChangingText(LabelState, "Прервано");
                EnablingButtons(true);
                ChangingText(ButtonSave, "Сохранить...");
                return;}
            }
            SaveFileDialog SFD = new SaveFileDialog();
            SFD.Filter = "STR-файлы (*.str)|*.str";
            SFD.OverwritePrompt = true;
            SFD.RestoreDirectory = true;
            SFD.Title = "Сохранить файл...";
            
            // The dialog only opens when the list has entries, because && stops before ShowDialog
            // on an empty list.
            if ((ListViewFiles.Items.Count > 0) && (SFD.ShowDialog() == DialogResult.OK))
            {
                StrPath = SFD.FileName;
                ChangingText(ButtonSave, "Отмена");
                
                // Progress is reset here; the worker sets the maximum once it knows how many files
                // it can read.
                ProgressBar1.Value = 0;
                // Защита от дурака
                EnablingButtons(false);
                // WriteStr runs off the UI thread, so all of its control updates go through the
                // Invoke helpers.
                thr = new Thread(new ThreadStart(WriteStr));
                thr.Priority = ThreadPriority.Normal;
                thr.Start();
            }
        }

        /// <summary>
        /// Рекурсивная функция для добавления файла с полным путем в String-массив.
        /// Входные параметры: путь к файлу, корневой файл добавляемой папки.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="rootPath"></param>
        private void ProcessFiles(string path, string rootPath)
        {
            // RootParentPath is the parent of rootPath: every part except the last, rejoined. For
            // the root C:\data\pack it is C:\data.
            string[] RootPathParts = rootPath.Split(Path.DirectorySeparatorChar);
            string RootParentPath = RootPathParts[0];
            for (int j = 1; j < RootPathParts.Length - 1; j++)
            {
                RootParentPath += Path.DirectorySeparatorChar + RootPathParts[j];
            }
            // Subfolders are handled before this folder's own files, so deeper files appear
            // earlier in the list.
            string[] dirs = Directory.GetDirectories(path);
            foreach (string dir in dirs)
            {
                ProcessFiles(dir, rootPath);
            }
            {
                string[] files = Directory.GetFiles(path);
                int CountFilesToPack = FilesToPack.Length;
                Array.Resize(ref FilesToPack, FilesToPack.Length + files.Length);
                for (int i = 0; i < files.Length; i++)
                {
                    // Each file is stored as the parent, then "//", then its path relative to the
                    // parent, so the archive name keeps the selected folder's name.
                    // C:\data\pack\sub\x.txt becomes C:\data//pack\sub\x.txt, and the list shows
                    // pack\sub\x.txt.
                    FilesToPack[CountFilesToPack + i] = files[i].Replace(RootParentPath + Path.DirectorySeparatorChar, RootParentPath + "//");
                    ListViewFiles.Items.Add(files[i].Replace(RootParentPath + Path.DirectorySeparatorChar, ""));
                }
            }
        }

        /// <summary>
        /// Метод удаления файлов из главного списка FilesToPack и из отображаемого списка.
        /// </summary>
        private void DeleteItems()
        {
            // Selections are copied into IsDel first, because removing items changes the indexes
            // while the loop runs.
            bool[] IsDel = new bool[ListViewFiles.Items.Count];
            for (int i = 0; i < ListViewFiles.Items.Count; i++)
            {
                if (ListViewFiles.Items[i].Selected == true)
                {
                    IsDel[i] = true;
                }
            }


            // Each deletion shifts FilesToPack and IsDel left by one and removes the list item;
            // i-- then rechecks the index that now holds the next entry. With A, B, C and A and B
            // selected, removing A leaves B, C with IsDel true, false, then B goes, leaving C.
            for (int i = 0; i < ListViewFiles.Items.Count; i++)
            {
                if (IsDel[i] == true)
                {
                    for (int j = i + 1; j < ListViewFiles.Items.Count; j++)
                    {
                        FilesToPack[j - 1] = FilesToPack[j];
                        IsDel[j - 1] = IsDel[j];
                    }
                    Array.Resize(ref FilesToPack, FilesToPack.Length - 1);
                    Array.Resize(ref IsDel, IsDel.Length - 1);
                    ListViewFiles.Items[i].Remove();
                    i--;
                }
            }
        }

        private void Form1_Resize(object sender, EventArgs e)
        {
            // Re-runs the layout so the controls follow the new client size.
            DrawForm();
        }
        /// <summary>
        /// Signatures matching the helpers below, so those helpers can be passed to Invoke.
        /// </summary>
        delegate void ChangeText(Control obj, string str);
        delegate void EnableControl(Control obj, bool enable);
        delegate void PerformStepPB1();
        delegate void SetMaximumPB1(int MaximumPB1);

        /// <summary>
        /// Метод изменения текста в указанном объекте (Control).
        /// </summary>
        /// <param name="obj">Объект.</param>
        /// <param name="str">Текст, который необходимо записать.</param>
        private void ChangingText(Control obj, string str)
        {
            // From the worker, InvokeRequired is true and the method calls itself again through
            // Invoke on the UI thread, where the second call sets the text. Invoke waits for that
            // call, and any exception it throws is ignored.
            if (obj.InvokeRequired)
            {
                try
                {
                    ChangeText d = new ChangeText(ChangingText);
                    this.Invoke(d, new object[] { obj, str });
                }
                catch { }
            }
            else
            {
                obj.Text = str;
            }
        }

        /// <summary>
        /// Метод для изменения значения главного прогрессбара на "1" (Step).
        /// </summary>
        private void PerformingStep()
        {
            // Same marshaling as ChangingText; each call advances the bar by its Step.
            if (ProgressBar1.InvokeRequired)
            {
                try
                {
                    PerformStepPB1 d = new PerformStepPB1(PerformingStep);
                    this.Invoke(d);
                }
                catch { }
            }
            else
            {
                ProgressBar1.PerformStep();
            }
        }

        /// <summary>
        /// Метод для выключения и включения нужных кнопок.
        /// </summary>
        /// <param name="enable">True - нужно включить, false - нужно выключить.</param>
        private void EnablingButtons(bool enable)
        {
            // ButtonSave is left alone so it stays clickable as the cancel button during a write.
            EnablingControl(ButtonAddFiles, enable);
            EnablingControl(ButtonAddFolder, enable);
            EnablingControl(ButtonDelete, enable);
            EnablingControl(ButtonDeleteAll, enable);
        }

        /// <summary>
        /// Метод для включения и отключения контрола (Control).
        /// </summary>
        /// <param name="obj">Контрол.</param>
        /// <param name="enable">True - нужно включить, false - нужно выключить.</param>
        private void EnablingControl(Control obj, bool enable)
        {
            // Same marshaling as ChangingText, setting Enabled on the UI thread.
            if (obj.InvokeRequired)
            {
                try
                {
                    EnableControl d = new EnableControl(EnablingControl);
                    this.Invoke(d, new object[] { obj, enable});
                }
                catch { }
            }
            else
            {
                obj.Enabled = enable;
            }
        }

        /// <summary>
        /// Установка максимального значения ProgressBar1.
        /// </summary>
        /// <param name="MaximumPB1">Максимальное значение.</param>
        private void SettingMaximum(int MaximumPB1)
        {
            // Same marshaling as ChangingText; WriteStr calls it once, after counting readable
            // files.
            if (ProgressBar1.InvokeRequired)
            {
                try
                {
                    SetMaximumPB1 d = new SetMaximumPB1(SettingMaximum);
                    this.Invoke(d, new object[] { MaximumPB1 });
                }
                catch { }
            }
            else
            {
                ProgressBar1.Maximum = MaximumPB1;
            }
        }

        /// <summary>
        /// Вся хрень дизайнера.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Disposes the designer components only on explicit disposal, then disposes the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Generated
        private System.Windows.Forms.ProgressBar ProgressBar1;
        private System.Windows.Forms.Button ButtonAddFiles;
        private System.Windows.Forms.ListView ListViewFiles;
        private System.Windows.Forms.Button ButtonSave;
        private System.Windows.Forms.Button ButtonDelete;
        private System.Windows.Forms.Button ButtonAddFolder;
        private System.Windows.Forms.Button ButtonDeleteAll;
        private System.Windows.Forms.Label LabelState;
        private System.Windows.Forms.Label LabelCopyright;
        /// <summary>
        /// Creates the controls with initial bounds that DrawForm later replaces. It also sets the
        /// progress Step of 1 that the step count relies on, enables KeyPreview for Form1_KeyDown
        /// and attaches all handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.ProgressBar1 = new System.Windows.Forms.ProgressBar();
            this.ButtonAddFiles = new System.Windows.Forms.Button();
            this.ListViewFiles = new System.Windows.Forms.ListView();
            this.ButtonSave = new System.Windows.Forms.Button();
            this.ButtonDelete = new System.Windows.Forms.Button();
            this.ButtonAddFolder = new System.Windows.Forms.Button();
            this.ButtonDeleteAll = new System.Windows.Forms.Button();
            this.LabelState = new System.Windows.Forms.Label();
            this.LabelCopyright = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // ProgressBar1
            // 
            this.ProgressBar1.Location = new System.Drawing.Point(12, 392);
            this.ProgressBar1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ProgressBar1.Name = "ProgressBar1";
            this.ProgressBar1.Size = new System.Drawing.Size(608, 30);
            this.ProgressBar1.Step = 1;
            this.ProgressBar1.TabIndex = 0;
            // 
            // ButtonAddFiles
            // 
            this.ButtonAddFiles.Location = new System.Drawing.Point(474, 11);
            this.ButtonAddFiles.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ButtonAddFiles.Name = "ButtonAddFiles";
            this.ButtonAddFiles.Size = new System.Drawing.Size(150, 40);
            this.ButtonAddFiles.TabIndex = 1;
            this.ButtonAddFiles.Text = "Добавить файлы...";
            this.ButtonAddFiles.UseVisualStyleBackColor = true;
            this.ButtonAddFiles.Click += new System.EventHandler(this.ButtonAddFiles_Click);
            // 
            // ListViewFiles
            // 
            this.ListViewFiles.FullRowSelect = true;
            this.ListViewFiles.Location = new System.Drawing.Point(14, 11);
            this.ListViewFiles.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ListViewFiles.Name = "ListViewFiles";
            this.ListViewFiles.Size = new System.Drawing.Size(454, 363);
            this.ListViewFiles.TabIndex = 2;
            this.ListViewFiles.UseCompatibleStateImageBehavior = false;
            this.ListViewFiles.View = System.Windows.Forms.View.List;
            // 
            // ButtonSave
            // 
            this.ButtonSave.Location = new System.Drawing.Point(474, 334);
            this.ButtonSave.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ButtonSave.Name = "ButtonSave";
            this.ButtonSave.Size = new System.Drawing.Size(150, 40);
            this.ButtonSave.TabIndex = 3;
            this.ButtonSave.Text = "Сохранить...";
            this.ButtonSave.UseVisualStyleBackColor = true;
            this.ButtonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // ButtonDelete
            // 
            this.ButtonDelete.Location = new System.Drawing.Point(474, 103);
            this.ButtonDelete.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ButtonDelete.Name = "ButtonDelete";
            this.ButtonDelete.Size = new System.Drawing.Size(150, 40);
            this.ButtonDelete.TabIndex = 5;
            this.ButtonDelete.Text = "Удалить выбранное";
            this.ButtonDelete.UseVisualStyleBackColor = true;
            this.ButtonDelete.Click += new System.EventHandler(this.ButtonDelete_Click);
            // 
            // ButtonAddFolder
            // 
            this.ButtonAddFolder.Location = new System.Drawing.Point(474, 59);
            this.ButtonAddFolder.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ButtonAddFolder.Name = "ButtonAddFolder";
            this.ButtonAddFolder.Size = new System.Drawing.Size(150, 40);
            this.ButtonAddFolder.TabIndex = 6;
            this.ButtonAddFolder.Text = "Добавить папку...";
            this.ButtonAddFolder.UseVisualStyleBackColor = true;
            this.ButtonAddFolder.Click += new System.EventHandler(this.ButtonAddFolder_Click);
            // 
            // ButtonDeleteAll
            // 
            this.ButtonDeleteAll.Location = new System.Drawing.Point(474, 147);
            this.ButtonDeleteAll.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.ButtonDeleteAll.Name = "ButtonDeleteAll";
            this.ButtonDeleteAll.Size = new System.Drawing.Size(150, 40);
            this.ButtonDeleteAll.TabIndex = 7;
            this.ButtonDeleteAll.Text = "Удалить все";
            this.ButtonDeleteAll.UseVisualStyleBackColor = true;
            this.ButtonDeleteAll.Click += new System.EventHandler(this.ButtonDeleteAll_Click);
            // 
            // LabelState
            // 
            this.LabelState.AutoSize = true;
            this.LabelState.Location = new System.Drawing.Point(12, 376);
            this.LabelState.Name = "LabelState";
            this.LabelState.Size = new System.Drawing.Size(41, 14);
            this.LabelState.TabIndex = 8;
            this.LabelState.Text = "label1";
            // 
            // LabelCopyright
            // 
            this.LabelCopyright.AutoSize = true;
            this.LabelCopyright.Location = new System.Drawing.Point(547, 440);
            this.LabelCopyright.Name = "LabelCopyright";
            this.LabelCopyright.Size = new System.Drawing.Size(73, 14);
            this.LabelCopyright.TabIndex = 9;
            this.LabelCopyright.Text = "© John Doe 2011";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(632, 453);
            this.Controls.Add(this.LabelCopyright);
            this.Controls.Add(this.LabelState);
            this.Controls.Add(this.ButtonDeleteAll);
            this.Controls.Add(this.ButtonAddFolder);
            this.Controls.Add(this.ButtonDelete);
            this.Controls.Add(this.ButtonSave);
            this.Controls.Add(this.ListViewFiles);
            this.Controls.Add(this.ButtonAddFiles);
            this.Controls.Add(this.ProgressBar1);
            this.Font = new System.Drawing.Font("Arial", 9F);
            this.ForeColor = System.Drawing.Color.Black;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "Form1";
            this.Text = "Упаковщик STR для Петьки 1-2 by John Doe";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form1_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Aborts a running write when the window closes, so the worker does not outlive the form;
        /// unlike Cancel, this leaves the partial file in place.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (thr != null)
                if (thr.IsAlive)
                {
                    thr.Abort();
                }
        }
    }
}
