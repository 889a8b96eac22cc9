/*
 * Runs the main window of a WPF tool that deodexes an Android system folder the user picks.
 * Choosing a folder sets the shared systemPath, fills device details from build.prop, and enables
 * one checkbox for each of the app, framework and priv-app subfolders that exist. Deodexing first
 * calls readyToDeodex, which checks the tools and the bootclasspath folders. A BackgroundWorker
 * then collects .odex and .oat files and, for each file, runs baksmali "list dex", baksmali
 * "deodex" and smali "assemble" as java child processes, then passes each rebuilt dex to
 * Utils.zipFile with the apk or jar path that Utils derives. Progress reaches the UI through
 * ReportProgress, and the completion handler restores the controls and can delete the oat
 * leftovers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Deodexer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Tag passed to every Log call in this window, so its log lines can be told apart from
        /// those of other sources.
        /// </summary>
        private const string TAG = "MainWindow";

        /// <summary>
        /// Caption for every message box this window shows.
        /// </summary>
        private const string TITLE = "Alrera Deodexer";

        /// <summary>
        /// Root of the chosen system folder, without a trailing backslash; every subfolder path is
        /// built by appending a backslash-prefixed name such as @"\app". It stays null until a
        /// folder is picked in the dialog, and deodexBtn_Click refuses to start while it is null.
        /// </summary>
        private string systemPath = null;

        /// <summary>
        /// Initial value comes from the saved settings when the window is built. deodexBtn_Click
        /// reads it again on every click, so a value saved to settings after startup is still
        /// picked up.
        /// </summary>
        public string baksmaliPath = Deodexer.Properties.Settings.Default.baksmaliPath;

        public string smaliPath = Deodexer.Properties.Settings.Default.smaliPath;

        /// <summary>
        /// Executable name with no directory, so Process.Start must find java through the PATH.
        /// readyToDeodex turns a failed start into the "Java installed and set in PATH" message.
        /// </summary>
        private string java = "java";

        public MainWindow()
        {
            // InitializeComponent must run first because the next line uses logListView. Its Items
            // collection is cast to INotifyCollectionChanged so that logListView_CollectionChanged
            // can scroll every newly added log row into view.
            InitializeComponent();
            ((INotifyCollectionChanged)logListView.Items).CollectionChanged += logListView_CollectionChanged;

            Log.i(TAG, "Alrera Deodexer " + System.Windows.Forms.Application.ProductVersion + " started successfully!");
            Log.i(TAG, "Detected OS: " + Environment.OSVersion + " - " + Utils.getOsBit());
        }

        /// <summary>
        /// Lets the user pick the system folder, then rebuilds the checkbox and button state from
        /// scratch and reads device details. If the dialog is cancelled, nothing changes, including
        /// systemPath.
        /// </summary>
        private void systemPathBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "systemPathBtn_Click() called");

            try
            {
                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.Description = "Please choose the /system folder you want to deodex:";
                dialog.ShowNewFolderButton = false;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    systemPathTxt.Text = dialog.SelectedPath;
                    // systemPath is set before build.prop is opened, so a missing build.prop still
                    // leaves the folder selected and the checkboxes set below.
                    systemPath = dialog.SelectedPath;

                    // A checkbox is enabled and ticked only for the system subfolders that are
                    // actually present. Missing folders leave their box disabled, also when an
                    // earlier choice had them.
                    appChkbox.IsChecked = frameworkChkbox.IsChecked = privAppChkbox.IsChecked = false;
                    // Everything is disabled first and then re-enabled one folder at a time. The
                    // result therefore depends only on the folder just chosen, not on an earlier
                    // choice.
                    Utils.disableCheckboxes(appChkbox, frameworkChkbox, privAppChkbox);
                    // The deodex and settings buttons come back only when a framework folder
                    // exists, because readyToDeodex and both per-file deodex methods need
                    // systemPath\framework for the bootclasspath.
                    Utils.disableButtons(deodexBtn, settingsBtn);
                    if (Directory.Exists(dialog.SelectedPath + @"\app"))
                    {
                        Utils.enableAndCheck(appChkbox);
                    }

                    if (Directory.Exists(dialog.SelectedPath + @"\framework"))
                    {
                        Utils.enableAndCheck(frameworkChkbox);

                        Utils.enableButtons(deodexBtn, settingsBtn);
                    }

                    if (Directory.Exists(dialog.SelectedPath + @"\priv-app"))
                    {
                        Utils.enableAndCheck(privAppChkbox);
                    }

                    // Any of the four values stays null if its key is missing. The string
                    // concatenation below then turns a null value into empty text after its label.
                    string line = null;
                    string build_version_release = null;
                    string product_model = null;
                    string build_display_id = null;
                    string product_cpu_abi = null;

                    // Utils.getBuildPropFile supplies the path. If no file is there, the
                    // StreamReader constructor throws FileNotFoundException, which the first catch
                    // turns into the "Build.prop not found!" label.
                    StreamReader buildProp = new StreamReader(Utils.getBuildPropFile(dialog.SelectedPath));
                    while ((line = buildProp.ReadLine()) != null)
                    {
                        // Each key is matched as a prefix that includes '=', so a longer key that
                        // only begins with the same text does not match. The value is everything
                        // after the last '=': "ro.product.model=A=B" yields "B". If a key appears
                        // more than once, the later line wins.
                        if (line.StartsWith("ro.build.version.release="))
                        {
                            build_version_release = line.Substring(line.LastIndexOf('=') + 1);
                        }
                        else if (line.StartsWith("ro.product.model="))
                        {
                            product_model = line.Substring(line.LastIndexOf('=') + 1);
                        }
                        else if (line.StartsWith("ro.build.display.id="))
                        {
                            build_display_id = line.Substring(line.LastIndexOf('=') + 1);
                        }
                        else if (line.StartsWith("ro.product.cpu.abi="))
                        {
                            product_cpu_abi = line.Substring(line.LastIndexOf('=') + 1);
                        }
                    }
                    // The label is enabled only once there is something to show, either these
                    // details or the not-found text in the catch below.
                    androidInfoLbl.IsEnabled = true;
                    androidInfoLbl.Content = "Android version: " + build_version_release
                        + "\nModel: " + product_model
                        + "\nBuild ID: " + build_display_id
                        + "\nCPU Abi: " + product_cpu_abi;
                    buildProp.Close();
                }
            }
            catch (FileNotFoundException ex)
            {
                // Only a missing file gets a user-visible message. Other failures in this handler
                // are logged by the general catch and leave the label as it was.
                Log.w(TAG, "EXCEPTION: " + ex.FileName + " not found!");
                Log.w(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.w(TAG, "Caused by: " + ex.InnerException);
                }

                androidInfoLbl.IsEnabled = true;
                androidInfoLbl.Content = "Build.prop not found!";
            }
            catch (Exception ex)
            {
                // Every other exception is only logged. Whatever checkbox and button state was
                // reached before the failure stays in place.
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Starts a deodex run after three checks in order: the smali and baksmali paths are not
        /// empty, no path is null, and readyToDeodex passes. readyToDeodex shows its own message
        /// when it fails, so that branch only logs here.
        /// </summary>
        private void deodexBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "deodexBtn_Click() called");

            // The paths are reloaded from settings on every click rather than taken from the
            // fields' startup values.
            smaliPath = Deodexer.Properties.Settings.Default.smaliPath;
            baksmaliPath = Deodexer.Properties.Settings.Default.baksmaliPath;

            try
            {
                // The empty-string check comes first. A null path is not equal to "", so it passes
                // this test and is caught by the null test on the next line instead.
                if (smaliPath != "" && baksmaliPath != "")
                {
                    if (smaliPath != null && baksmaliPath != null && systemPath != null)
                    {
                        // The progress bar is shown and the controls are disabled only after every
                        // check has passed. A failed check therefore leaves the window usable.
                        if (readyToDeodex())
                        {
                            // The folder and settings controls stay disabled while the worker
                            // runs, and are re-enabled in RunWorkerCompleted, or below when no
                            // worker starts.
                            progressBar.Visibility = Visibility.Visible;

                            // Disable buttons
                            Utils.disableButtons(deodexBtn, settingsBtn, systemPathBtn);

                            // Disable checkboxes
                            Utils.disableCheckboxes(appChkbox, frameworkChkbox, privAppChkbox);

                            // A new worker is created for each run, so handlers never pile up on a
                            // reused instance.
                            BackgroundWorker Deodexing = new BackgroundWorker();

                            // All three branches wire the same handlers. The branch only decides
                            // whether any selected folder exists, because DoWork reads all three
                            // checkboxes again itself. For example, with only framework ticked,
                            // the first two tests fail, the third starts the worker, and DoWork
                            // processes framework alone.
                            if (appChkbox.IsChecked == true && Directory.Exists(systemPath + @"\app"))
                            {
                                // App
                                Deodexing.WorkerReportsProgress = true;
                                Deodexing.DoWork += new DoWorkEventHandler(deodexProcess_DoWork);
                                Deodexing.ProgressChanged += new ProgressChangedEventHandler(deodexProcess_ProgressChanged);
                                Deodexing.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deodexProcess_RunWorkerCompleted);
                                Deodexing.RunWorkerAsync();
                            }
                            else if (privAppChkbox.IsChecked == true && Directory.Exists(systemPath + @"\priv-app"))
                            {
                                // Priv-app
                                Deodexing.WorkerReportsProgress = true;
                                Deodexing.DoWork += new DoWorkEventHandler(deodexProcess_DoWork);
                                Deodexing.ProgressChanged += new ProgressChangedEventHandler(deodexProcess_ProgressChanged);
                                Deodexing.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deodexProcess_RunWorkerCompleted);
                                Deodexing.RunWorkerAsync();
                            }
                            else if (frameworkChkbox.IsChecked == true && Directory.Exists(systemPath + @"\framework"))
                            {
                                // Framework
                                Deodexing.WorkerReportsProgress = true;
                                Deodexing.DoWork += new DoWorkEventHandler(deodexProcess_DoWork);
                                Deodexing.ProgressChanged += new ProgressChangedEventHandler(deodexProcess_ProgressChanged);
                                Deodexing.RunWorkerCompleted += new RunWorkerCompletedEventHandler(deodexProcess_RunWorkerCompleted);
                                Deodexing.RunWorkerAsync();
                            }
                            else
                            {
                                // No worker was started, so RunWorkerCompleted will never run. The
                                // controls disabled above have to be restored here.
                                progressBar.Visibility = Visibility.Hidden;
                                Utils.enableButtons(deodexBtn, settingsBtn, systemPathBtn);
                                Utils.enableCheckboxes(appChkbox, frameworkChkbox, privAppChkbox);
                                System.Windows.MessageBox.Show("No folders selected!", TITLE);
                            }
                        }
                        else
                        {
                            Log.w(TAG, "readyToDeodex() returned false!");
                        }
                    }
                    else
                    {
                        // Reached mainly when no folder has been chosen yet, since systemPath
                        // starts as null.
                        Log.w(TAG, "smaliPath or baksmaliPath or systemPath returned null!");
                        System.Windows.MessageBox.Show("Not ready yet!", TITLE);
                    }
                }
                else
                {
                     Log.w(TAG, "smaliPath or baksmaliPath are empty!");
                     System.Windows.MessageBox.Show("Please select the path of smali and baksmali binaries in settings.", TITLE);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread and sets e.Result to the number of files handed to the deodex
        /// methods. Failures inside those methods are caught and logged there, so the count is of
        /// files attempted, not files that succeeded. App and priv-app files share one progress
        /// sequence; framework .odex and .oat files each restart their own sequence at 1.
        /// </summary>
        private void deodexProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            Log.d(TAG, "deodexProcess_DoWork() called");

            try
            {
                // Kept so progress can be reported. ReportProgress works because deodexBtn_Click
                // set WorkerReportsProgress before starting.
                BackgroundWorker bw = sender as BackgroundWorker;

                // WPF controls may only be read on the UI thread, so each checkbox is read through
                // its Dispatcher. An indeterminate (null) IsChecked counts as false.
                bool? app = appChkbox.Dispatcher.Invoke(new Func<bool?>(() =>
                {
                    if (appChkbox.IsChecked.HasValue)
                    {
                        return appChkbox.IsChecked.Value;
                    }

                    return false;
                }));

                bool? privApp = privAppChkbox.Dispatcher.Invoke(new Func<bool?>(() =>
                {
                    if (privAppChkbox.IsChecked.HasValue)
                    {
                        return privAppChkbox.IsChecked.Value;
                    }

                    return false;
                }));

                // Accumulates the counts from the app block and the framework block.
                int totalDeodexed = 0;

                // When both app and priv-app are selected, priv-app files are processed first and
                // app files continue the same numbering. For example, 3 app and 2 priv-app odex
                // files give a total of 5: priv-app reports 1 and 2, app reports 3 to 5, and
                // currentProgress ends at 6.
                if (app == true && Directory.Exists(systemPath + @"\app"))
                {
                    // App Folder
                    int currentProgress = 1;
                    // searchOdex returns an empty list on an empty or unreadable folder, so the
                    // loops simply do nothing.
                    List<string> appOdexFiles = searchOdex(systemPath + @"\app");
                    int appOdexSize = appOdexFiles.Count();

                    if (privApp == true && Directory.Exists(systemPath + @"\priv-app"))
                    {
                        // Priv-app folder
                        List<string> privAppOdexFiles = searchOdex(systemPath + @"\priv-app");
                        int privAppOdexSize = privAppOdexFiles.Count();
                        // The reported maximum covers both folders, so the bar runs from 1 to the
                        // combined count without restarting between them.
                        appOdexSize += privAppOdexSize;

                        foreach (string f in privAppOdexFiles)
                        {
                            string[] progressReport = { appOdexSize.ToString(), f, "apps" };
                            bw.ReportProgress(currentProgress, progressReport);
                            deodexOdexFile(f);
                            currentProgress++;
                        }
                    }

                    foreach (string f in appOdexFiles)
                    {
                        string[] progressReport = { appOdexSize.ToString(), f, "apps" };
                        bw.ReportProgress(currentProgress, progressReport);
                        deodexOdexFile(f);
                        currentProgress++;
                    }

                    // currentProgress starts at 1 and is incremented once per file, so subtracting
                    // 1 gives the number of files processed. In the 3+2 example this is 6 - 1 = 5.
                    totalDeodexed += currentProgress - 1;
                }
                else if (privApp == true && Directory.Exists(systemPath + @"\priv-app"))
                {
                    // Priv-app folder
                    int currentProgress = 1;
                    // Used only when app is not selected or its folder is missing; the same
                    // numbering runs over priv-app files alone.
                    List<string> privAppOdexFiles = searchOdex(systemPath + @"\priv-app");
                    int privAppOdexSize = privAppOdexFiles.Count();

                    foreach (string f in privAppOdexFiles)
                    {
                        string[] progressReport = { privAppOdexSize.ToString(), f, "apps" };
                        bw.ReportProgress(currentProgress, progressReport);
                        deodexOdexFile(f);
                        currentProgress++;
                    }

                    totalDeodexed += currentProgress - 1;
                }

                // Framework folder
                bool? framework = frameworkChkbox.Dispatcher.Invoke(new Func<bool?>(() =>
                {
                    if (frameworkChkbox.IsChecked.HasValue)
                    {
                        return frameworkChkbox.IsChecked.Value;
                    }

                    return false;
                }));

                // Framework is handled after the app folders in the same worker. Its progress
                // counters start again at 1, so the bar and its maximum reset when this block
                // begins.
                if (framework == true && Directory.Exists(systemPath + @"\framework"))
                {
                    // Deodex odex files
                    List<string> frameworkOdexFiles = searchOdex(systemPath + @"\framework");
                    int frameworkOdexSize = frameworkOdexFiles.Count();
                    // .odex files are all processed before any .oat file. Each kind reports its
                    // own total as the progress maximum.
                    int odexDeodexed = 1;
                    foreach (string f in frameworkOdexFiles)
                    {
                        string[] progressReport = { frameworkOdexSize.ToString(), f, "framework" };
                        bw.ReportProgress(odexDeodexed, progressReport);
                        deodexOdexFile(f);
                        odexDeodexed++;
                    }

                    // Deodex oat fileS
                    List<string> frameworkOatFiles = searchOat(systemPath + @"\framework");
                    int frameworkOatSize = frameworkOatFiles.Count();
                    int oatDeodexed = 1;
                    foreach (string f in frameworkOatFiles)
                    {
                        string[] progressReport = { frameworkOatSize.ToString(), f, "framework" };
                        bw.ReportProgress(oatDeodexed, progressReport);
                        deodexOatFile(f);
                        oatDeodexed++;
                    }

                    // Each counter ends one past its file count. For example, 4 odex and 2 oat
                    // files leave odexDeodexed at 5 and oatDeodexed at 3, adding 4 + 2 = 6.
                    totalDeodexed += odexDeodexed - 1 + oatDeodexed - 1;
                }

                // RunWorkerCompleted casts this value to int. It is set only when every step above
                // has finished.
                e.Result = totalDeodexed;
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread for each ReportProgress call. UserState is a three-string array:
        /// [0] is the total for the current sequence, [1] the full path of the file and [2] a label
        /// ("apps" or "framework"). ProgressPercentage carries the 1-based file index rather than a
        /// percentage.
        /// </summary>
        private void deodexProcess_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Log.d(TAG, "deodexProcess_ProgressChanged() called");

            try
            {
                string[] state = (string[])e.UserState;
                // The maximum is set from each report because it changes between sequences, for
                // instance from the app total to the framework odex total.
                progressBar.Maximum = Convert.ToInt32(state[0]);
                progressBar.Value = e.ProgressPercentage;
                // For example, an index of 3 with state {"5", @"C:\sys\app\Foo\oat\arm\Foo.odex",
                // "apps"} shows "Deodexing apps: Foo.odex (3/5)".
                statusLbl.Content = "Deodexing " + state[2] + ": " + Path.GetFileName(state[1]) + " (" + e.ProgressPercentage + "/" + state[0] + ")";
                // The full path goes to both the on-screen log list and the Log output, while the
                // status label shows only the file name.
                logToTextBox("Deodexing " + state[1]);
                Log.i(TAG, "Deodexing " + state[1]);
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns. It puts the bar back to its 0–100 default
        /// and hides it, re-enables the controls disabled in deodexBtn_Click, reports the count,
        /// and offers to delete the leftover oat data.
        /// </summary>
        private void deodexProcess_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Log.d(TAG, "deodexProcess_RunWorkerCompleted() called");

            try
            {
                // The cast comes first, so if it throws, none of the resetting below happens and
                // the exception is only logged.
                int result = (int)e.Result;
                progressBar.Value = 0;
                progressBar.Maximum = 100;
                progressBar.Visibility = Visibility.Hidden;

                // Enable buttons
                Utils.enableButtons(deodexBtn, settingsBtn, systemPathBtn);

                // Enable checkboxes
                Utils.enableCheckboxes(appChkbox, frameworkChkbox, privAppChkbox);

                statusLbl.Content = "Idle";
                logToTextBox("Done! Deodexed " + result + " file(s).");

                // A Windows Forms message box is used here because it offers a Yes/No choice. The
                // count goes into both this message and the log list.
                if (System.Windows.Forms.MessageBox.Show("Done! Deodexed " + result + " files(s).\n\n"
                    + "Would you like to delete all odex/oat files?",
                      TITLE,
                      System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    // The checkboxes were disabled for the whole run, so their state still matches
                    // what was chosen when deodexing started. The existence checks guard folders
                    // that were never present.
                    if (appChkbox.IsChecked == true && Directory.Exists(systemPath + @"\app"))
                    {
                        searchAndDeleteOatFolders(systemPath + @"\app");
                    }
                    if (frameworkChkbox.IsChecked == true && Directory.Exists(systemPath + @"\framework"))
                    {
                        // Removes every directory named exactly "oat" at any depth under
                        // framework, including the folders the odex files were read from.
                        searchAndDeleteOatFolders(systemPath + @"\framework");
                        // The arm and arm64 folders served as the bootclasspath (-d) for every
                        // deodex call. They are removed only after the run has finished and only
                        // when framework was selected.
                        if (Directory.Exists(systemPath + @"\framework\arm"))
                        {
                            Utils.DeleteDirectory(systemPath + @"\framework\arm");
                        }
                        if (Directory.Exists(systemPath + @"\framework\arm64"))
                        {
                            Utils.DeleteDirectory(systemPath + @"\framework\arm64");
                        }
                    }
                    if (privAppChkbox.IsChecked == true && Directory.Exists(systemPath + @"\priv-app"))
                    {
                        searchAndDeleteOatFolders(systemPath + @"\priv-app");
                    }
                }
                Log.i(TAG, "Done! Deodexed " + result + " files(s).");
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Deodexes one framework .oat file. Only names starting with "boot-" and the exact name
        /// "boot.oat" are handled; any other .oat file is left untouched and produces no message.
        /// The file's parent folder name must also exist under systemPath\framework, because that
        /// folder is passed to baksmali as the bootclasspath directory.
        /// </summary>
        private void deodexOatFile(string oatFile)
        {
            Log.d(TAG, "deodexOatFile() called");

            try
            {
                // For example, @"C:\sys\framework\arm64\boot-ext.oat" gives oatFolder "arm64" and
                // oatName "boot-ext.oat".
                string oatFolder = Path.GetFileName(Path.GetDirectoryName(oatFile));
                string oatName = Path.GetFileName(oatFile);

                if (Directory.Exists(systemPath + @"\framework\" + oatFolder))
                {
                    // Temporary smali folders and rebuilt dex files are written next to the oat
                    // file and deleted again after each entry.
                    string outputFolder = Path.GetDirectoryName(oatFile) + @"\";
                    if (oatName.StartsWith("boot-"))
                    {
                        Utils.getOatNameFromBoot(oatName);
                        Process oatListProcess = new Process
                        {
                            StartInfo = new ProcessStartInfo()
                            {
                                FileName = java,
                                Arguments = "-jar \"" + baksmaliPath + "\" list dex \""
                                            + oatFile + "\"",
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                CreateNoWindow = true
                            }
                        };
                        // The process is awaited before its redirected output is read, and the
                        // listing is then read one line per dex entry.
                        oatListProcess.Start();
                        oatListProcess.WaitForExit();
                        // On a non-zero exit code, this logging loop reads stdout to the end. The
                        // per-line loop below then finds the stream already ended, and no entries
                        // are deodexed for this file.
                        if (oatListProcess.ExitCode != 0)
                        {
                            Log.e(TAG, "Check process returned error code: " + Convert.ToString(oatListProcess.ExitCode));
                            while (!oatListProcess.StandardOutput.EndOfStream)
                            {
                                Log.e(TAG, oatListProcess.StandardOutput.ReadLine());
                            }
                        }
                        while (!oatListProcess.StandardOutput.EndOfStream)
                        {
                            string output = oatListProcess.StandardOutput.ReadLine();
                            // Utils.getNameAndClasses is expected to split a listing line so that
                            // element [0] is the entry name and [1] the dex name. The loop body
                            // runs Length - 1 times with the same two elements: once for a
                            // two-element result and not at all for a one-element result.
                            for (int i = 2; i <= Utils.getNameAndClasses(output).Length; i++)
                            {
                                string dexExtension = Path.GetExtension(Utils.getNameAndClasses(output)[0]);
                                // Strips the extension from the entry name, so "core.jar" becomes
                                // dexFileName "core" with dexExtension ".jar". The stripped name
                                // becomes the temporary smali folder.
                                string dexFileName = Utils.getNameAndClasses(output)[0].Substring(0, Utils.getNameAndClasses(output)[0].Length - dexExtension.Length);
                                string classesDotDex_customName = Utils.getNameAndClasses(output)[1];
                                // The primary "classes.dex" is addressed through the oat path
                                // alone. Any other dex, such as "classes2.dex", is appended to the
                                // oat path as "/classes2.dex".
                                string classesDotDex_name = classesDotDex_customName == "classes.dex" ? "" : (@"/" + classesDotDex_customName);
                                // Utils derives the archive path from the oat path and the entry's
                                // full name; the rebuilt dex is zipped into that archive.
                                string jarPath = Utils.getJarPathFromOat(oatFile, dexFileName + dexExtension);

                                // Deodex
                                Process process = new Process
                                {
                                    StartInfo = new ProcessStartInfo()
                                    {
                                        FileName = java,
                                        Arguments = "-jar \"" + baksmaliPath + "\" deodex \""
                                          + oatFile + classesDotDex_name + "\" -d \""
                                          + systemPath + "\\framework\\"
                                          + oatFolder + "\" -o \""
                                          + outputFolder + dexFileName + "\"",
                                        UseShellExecute = false,
                                        RedirectStandardOutput = true,
                                        CreateNoWindow = true
                                    }
                                };
                                process.Start();
                                process.WaitForExit();
                                if (process.ExitCode != 0)
                                {
                                    Log.e(TAG, "Baksmali process returned error code: " + Convert.ToString(process.ExitCode));
                                    while (!process.StandardOutput.EndOfStream)
                                    {
                                        Log.e(TAG, process.StandardOutput.ReadLine());
                                    }
                                }

                                // Return classes.dex
                                process = new Process
                                {
                                    StartInfo = new ProcessStartInfo()
                                    {
                                        FileName = java,
                                        Arguments = "-jar \"" + smaliPath + "\" assemble \""
                                            + outputFolder + dexFileName + "\" -o \""
                                            + outputFolder + classesDotDex_customName + "\"",
                                        UseShellExecute = false,
                                        RedirectStandardOutput = true,
                                        CreateNoWindow = true
                                    }
                                };
                                // smali reassembles that smali folder into a dex file named like
                                // the original entry dex, such as classes.dex or classes2.dex.
                                process.Start();
                                process.WaitForExit();
                                if (process.ExitCode != 0)
                                {
                                    Log.e(TAG, "Smali process returned error code: " + Convert.ToString(process.ExitCode));
                                    while (!process.StandardOutput.EndOfStream)
                                    {
                                        Log.e(TAG, process.StandardOutput.ReadLine());
                                    }
                                }

                                // The rebuilt dex goes into the archive first, and only then are
                                // the temporary smali folder and dex file removed. This happens
                                // whatever exit codes the two processes returned.
                                Utils.zipFile(jarPath, outputFolder + classesDotDex_customName);

                                Utils.DeleteDirectory(outputFolder + dexFileName);
                                File.Delete(outputFolder + classesDotDex_customName);
                            }
                        }
                    }
                    else if (oatName == "boot.oat")
                    {
                        Process oatListProcess = new Process
                        {
                            StartInfo = new ProcessStartInfo()
                            {
                                FileName = java,
                                Arguments = "-jar \"" + baksmaliPath + "\" list dex \""
                                            + oatFile + "\"",
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                CreateNoWindow = true
                            }
                        };
                        oatListProcess.Start();
                        oatListProcess.WaitForExit();
                        if (oatListProcess.ExitCode != 0)
                        {
                            Log.e(TAG, "Check process returned error code: " + Convert.ToString(oatListProcess.ExitCode));
                            while (!oatListProcess.StandardOutput.EndOfStream)
                            {
                                Log.e(TAG, oatListProcess.StandardOutput.ReadLine());
                            }
                        }
                        while (!oatListProcess.StandardOutput.EndOfStream)
                        {
                            string output = oatListProcess.StandardOutput.ReadLine();
                            for (int i = 2; i <= Utils.getNameAndClasses(output).Length; i++)
                            {
                                // Unlike the boot- branch, the full entry name is kept here
                                // because it forms part of the baksmali input path.
                                string secondaryDexFile = Utils.getNameAndClasses(output)[0];
                                string secondaryDexExtension = Path.GetExtension(Utils.getNameAndClasses(output)[0]);
                                string secondaryDexFileName = Utils.getNameAndClasses(output)[0].Substring(0, Utils.getNameAndClasses(output)[0].Length - secondaryDexExtension.Length);
                                string secondaryDexClassesDotDex_customName = Utils.getNameAndClasses(output)[1];
                                // For example, entry "core.jar" with dex "classes2.dex" gives the
                                // input "<oat>/core.jar:classes2.dex"; with "classes.dex" it is
                                // "<oat>/core.jar".
                                string secondaryDexClassesDotDex_name = (secondaryDexClassesDotDex_customName == "classes.dex") ? "" : (@":" + secondaryDexClassesDotDex_customName);
                                string secondaryJarPath = Utils.getJarPathFromOat(oatFile, secondaryDexFileName + secondaryDexExtension);

                                // Deodex
                                Process process = new Process
                                {
                                    StartInfo = new ProcessStartInfo()
                                    {
                                        FileName = java,
                                        Arguments = "-jar \"" + baksmaliPath + "\" deodex \""
                                          + oatFile + "/" + secondaryDexFile + secondaryDexClassesDotDex_name + "\" -d \""
                                          + systemPath + "\\framework\\"
                                          + oatFolder + "\" -o \""
                                          + outputFolder + secondaryDexFileName + "\"",
                                        UseShellExecute = false,
                                        RedirectStandardOutput = true,
                                        CreateNoWindow = true
                                    }
                                };
                                process.Start();
                                process.WaitForExit();
                                if (process.ExitCode != 0)
                                {
                                    Log.e(TAG, "Baksmali process returned error code: " + Convert.ToString(process.ExitCode));
                                    while (!process.StandardOutput.EndOfStream)
                                    {
                                        Log.e(TAG, process.StandardOutput.ReadLine());
                                    }
                                }

                                // Return classes.dex
                                process = new Process
                                {
                                    StartInfo = new ProcessStartInfo()
                                    {
                                        FileName = java,
                                        Arguments = "-jar \"" + smaliPath + "\" assemble \""
                                            + outputFolder + secondaryDexFileName + "\" -o \""
                                            + outputFolder + secondaryDexClassesDotDex_customName + "\"",
                                        UseShellExecute = false,
                                        RedirectStandardOutput = true,
                                        CreateNoWindow = true
                                    }
                                };
                                process.Start();
                                process.WaitForExit();
                                if (process.ExitCode != 0)
                                {
                                    Log.e(TAG, "Smali process returned error code: " + Convert.ToString(process.ExitCode));
                                    while (!process.StandardOutput.EndOfStream)
                                    {
                                        Log.e(TAG, process.StandardOutput.ReadLine());
                                    }
                                }

                                // Same clean-up order as the boot- case: first zip into the
                                // archive, then delete the temporary folder and the dex file.
                                Utils.zipFile(secondaryJarPath, outputFolder + secondaryDexClassesDotDex_customName);

                                Utils.DeleteDirectory(outputFolder + secondaryDexFileName);
                                File.Delete(outputFolder + secondaryDexClassesDotDex_customName);
                            }
                        }
                    }
                }
                else
                {
                    // The oat's parent folder name does not exist under framework, so there is no
                    // bootclasspath directory to pass. This message box is shown from the worker
                    // thread and appears once for each such file.
                    Log.e(TAG, "Bootclasspath not found!");
                    System.Windows.MessageBox.Show("Bootclasspath not found!", TITLE);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Deodexes one .odex file from app, priv-app or framework. The count of dex entries
        /// reported by "list dex" selects the path: 1 handles only classes.dex; more than 1 handles
        /// classes.dex and then classes2.dex up to classesN.dex; anything else shows an error. Each
        /// rebuilt dex is zipped into the archive returned by Utils.getApkPathFromOdex.
        /// </summary>
        private void deodexOdexFile(string odexFile)
        {
            Log.d(TAG, "deodexOdexFile() called");

            try
            {
                // The odex's parent folder name has to exist under systemPath\framework. For
                // example, @"C:\sys\app\Foo\oat\arm\Foo.odex" gives "arm", which is valid only if
                // framework\arm exists.
                string odexFolder = Path.GetFileName(Path.GetDirectoryName(odexFile));
                // apkPath is the archive that receives the rebuilt dex files. Utils derives it
                // from the odex path.
                string apkPath = Utils.getApkPathFromOdex(odexFile);

                if (Directory.Exists(systemPath + @"\framework\" + odexFolder))
                {
                    string outputDexFolder = Path.GetDirectoryName(odexFile) + @"\";
                    // For the example path, outputDexFolder is @"C:\sys\app\Foo\oat\arm\" and
                    // outputBaksmaliFolder is @"C:\sys\app\Foo\oat\arm\Foo".
                    string outputBaksmaliFolder = Path.GetDirectoryName(odexFile) + @"\" + Path.GetFileNameWithoutExtension(odexFile);

                    Process ListDex = new Process
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = java,
                            Arguments = "-jar \"" + baksmaliPath + "\" list dex \""
                                        + odexFile + "\"",
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        }
                    };
                    // The listing runs to completion before its output is read, so the entry count
                    // is known before any deodexing starts.
                    ListDex.Start();
                    ListDex.WaitForExit();

                    // On a non-zero exit code, this loop consumes the listing output. The count
                    // below is then computed from whatever text remains in the stream.
                    if (ListDex.ExitCode != 0)
                    {
                        Log.e(TAG, "Check process returned error code: " + Convert.ToString(ListDex.ExitCode));
                        while (!ListDex.StandardOutput.EndOfStream)
                        {
                            Log.e(TAG, ListDex.StandardOutput.ReadLine());
                        }
                    }

                    // Each line of the listing names one dex entry, so the line count from
                    // Utils.getLines is the number of dex files to rebuild.
                    int classes = Utils.getLines(ListDex.StandardOutput.ReadToEnd());
                    // The single-dex case redirects baksmali and smali output, so their stdout can
                    // be logged when one of them fails.
                    if (classes == 1)
                    {
                        // Deodex
                        Process process = new Process
                        {
                            StartInfo = new ProcessStartInfo()
                            {
                                FileName = java,
                                Arguments = "-jar \"" + baksmaliPath + "\" deodex \""
                                  + odexFile + "\" -d \""
                                  + systemPath + "\\framework\\"
                                  + odexFolder + "\" -o \""
                                  + outputBaksmaliFolder + "\"",
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                CreateNoWindow = true
                            }
                        };
                        process.Start();
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                        {
                            Log.e(TAG, "Baksmali process returned error code: " + Convert.ToString(process.ExitCode));
                            while (!process.StandardOutput.EndOfStream)
                            {
                                Log.e(TAG, process.StandardOutput.ReadLine());
                            }
                        }

                        // Return classes.dex
                        process = new Process
                        {
                            StartInfo = new ProcessStartInfo()
                            {
                                FileName = java,
                                Arguments = "-jar \"" + smaliPath + "\" assemble \""
                                    + outputBaksmaliFolder + "\" -o \""
                                    + outputDexFolder + "classes.dex\"",
                                UseShellExecute = false,
                                RedirectStandardOutput = true,
                                CreateNoWindow = true
                            }
                        };
                        process.Start();
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                        {
                            Log.e(TAG, "Smali process returned error code: " + Convert.ToString(process.ExitCode));
                            while (!process.StandardOutput.EndOfStream)
                            {
                                Log.e(TAG, process.StandardOutput.ReadLine());
                            }
                        }

                        // The rebuilt classes.dex is zipped into the apk, then the temporary smali
                        // folder and dex file are removed. This happens whatever exit codes the
                        // processes returned.
                        Utils.zipFile(apkPath, outputDexFolder + "classes.dex");

                        Utils.DeleteDirectory(outputBaksmaliFolder);
                        File.Delete(outputDexFolder + "classes.dex");
                    }

                    else if (classes > 1)
                    {
                        // Deodex
                        Process process = new Process
                        {
                            StartInfo = new ProcessStartInfo()
                            {
                                FileName = java,
                                Arguments = "-jar \"" + baksmaliPath + "\" deodex \""
                                  + odexFile + "\" -d \""
                                  + systemPath + "\\framework\\"
                                  + odexFolder + "\" -o \""
                                  + outputBaksmaliFolder + "\"",
                                UseShellExecute = false,
                                CreateNoWindow = true
                            }
                        };
                        // In the multi-dex branch output is not redirected, so only the exit code
                        // is logged on failure. The primary classes.dex is rebuilt first, exactly
                        // as in the single-dex case.
                        process.Start();
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                        {
                            Log.e(TAG, "Baksmali process returned error code: " + Convert.ToString(process.ExitCode));
                        }

                        // Return classes.dex
                        process = new Process
                        {
                            StartInfo = new ProcessStartInfo()
                            {
                                FileName = java,
                                Arguments = "-jar \"" + smaliPath + "\" assemble \""
                                    + outputBaksmaliFolder + "\" -o \""
                                    + outputDexFolder + "classes.dex\"",
                                UseShellExecute = false,
                                CreateNoWindow = true
                            }
                        };
                        process.Start();
                        process.WaitForExit();
                        if (process.ExitCode != 0)
                        {
                            Log.e(TAG, "Smali process returned error code: " + Convert.ToString(process.ExitCode));
                        }

                        // The primary dex is zipped and cleaned up before the loop starts, so the
                        // same temporary names are never used for two entries at once.
                        Utils.zipFile(apkPath, outputDexFolder + "classes.dex");

                        Utils.DeleteDirectory(outputBaksmaliFolder);
                        File.Delete(outputDexFolder + "classes.dex");

                        // The secondary entries are numbered from 2 up to the listed count. For
                        // example, with classes = 3 this handles "<odex>/classes2.dex" into the
                        // folder "<base>_classes2" and then "<odex>/classes3.dex" into
                        // "<base>_classes3".
                        for (int i = 2; i <= classes; i++)
                        {
                            // Deodex
                            process = new Process
                            {
                                StartInfo = new ProcessStartInfo()
                                {
                                    FileName = java,
                                    Arguments = "-jar \"" + baksmaliPath + "\" deodex \""
                                      + odexFile + "/classes" + Convert.ToString(i) + ".dex\" -d \""
                                      + systemPath + "\\framework\\"
                                      + odexFolder + "\" -o \""
                                      + outputBaksmaliFolder + "_classes" + Convert.ToString(i) + "\"",
                                    UseShellExecute = false,
                                    CreateNoWindow = true
                                }
                            };
                            process.Start();
                            process.WaitForExit();
                            if (process.ExitCode != 0)
                            {
                                Log.e(TAG, "Baksmali process returned error code: " + Convert.ToString(process.ExitCode));
                            }

                            // Return classes.dex
                            process = new Process
                            {
                                StartInfo = new ProcessStartInfo()
                                {
                                    FileName = java,
                                    Arguments = "-jar \"" + smaliPath + "\" assemble \""
                                        + outputBaksmaliFolder + "_classes" + Convert.ToString(i) + "\" -o \""
                                        + outputDexFolder + "classes" + Convert.ToString(i) + ".dex\"",
                                    UseShellExecute = false,
                                    CreateNoWindow = true
                                }
                            };
                            process.Start();
                            process.WaitForExit();
                            if (process.ExitCode != 0)
                            {
                                Log.e(TAG, "Smali process returned error code: " + Convert.ToString(process.ExitCode));
                            }

                            // Every secondary dex goes into the same apk under its own
                            // classesN.dex name, and its temporary folder and file are removed
                            // before the next one.
                            Utils.zipFile(apkPath, outputDexFolder + "classes" + Convert.ToString(i) + ".dex");

                            Utils.DeleteDirectory(outputBaksmaliFolder + "_classes" + Convert.ToString(i));
                            File.Delete(outputDexFolder + "classes" + Convert.ToString(i) + ".dex");
                        }
                    }
                    else
                    {
                        // Reached when the count is zero or less, for example when the listing
                        // produced no lines. Nothing is written to the apk.
                        Log.e(TAG, "Error getting classes!");
                        System.Windows.MessageBox.Show("Error getting classes!", TITLE);
                    }
                }
                else
                {
                    // No framework folder matches the odex's parent folder name, so baksmali has
                    // no bootclasspath. The file is skipped after a message box.
                    Log.e(TAG, "Bootclasspath not found!");
                    System.Windows.MessageBox.Show("Bootclasspath not found!", TITLE);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Deletes each directory named exactly "oat" at any depth below path, through
        /// Utils.DeleteDirectory. The first exception ends the loop, and it is only logged.
        /// </summary>
        private void searchAndDeleteOatFolders(string path)
        {
            Log.d(TAG, "searchAndDeleteOatFolders() called");

            try
            {
                // All matching directories are collected before any is deleted.
                foreach (string f in Directory.GetDirectories(path, @"oat", SearchOption.AllDirectories))
                {
                    Utils.DeleteDirectory(f);
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Returns every .odex file under path. The files directly in a folder come first, then
        /// each subfolder is searched depth-first in the order Directory.GetDirectories returns
        /// them. An empty or missing folder gives an empty list, not null.
        /// </summary>
        private List<string> searchOdex(string path)
        {
            Log.d(TAG, "searchOdex() called");

            List<string> paths = new List<string>();

            try
            {
                // If a folder cannot be listed, the exception is logged and the files already
                // collected at that level are returned. Sibling folders handled by other recursive
                // calls are not affected.
                foreach (string f in Directory.GetFiles(path, @"*.odex"))
                {
                    paths.Add(f);
                }

                foreach (string f in Directory.GetDirectories(path))
                {
                    paths.AddRange(searchOdex(f));
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }

            return paths;
        }

        /// <summary>
        /// Works exactly like searchOdex but matches *.oat. It is used only for the framework
        /// folder.
        /// </summary>
        private List<string> searchOat(string path)
        {
            Log.d(TAG, "searchOat() called");

            List<string> paths = new List<string>();

            try
            {
                // Same partial-result behaviour on failure as in searchOdex: whatever was gathered
                // before the exception is returned.
                foreach (string f in Directory.GetFiles(path, @"*.oat"))
                {
                    paths.Add(f);
                }

                foreach (string f in Directory.GetDirectories(path))
                {
                    paths.AddRange(searchOat(f));
                }
            }
            catch (Exception ex)
            {
                Log.e(TAG, "EXCEPTION: " + ex.Message);
                Log.e(TAG, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Log.e(TAG, "Caused by: " + ex.InnerException);
                }
            }

            return paths;
        }

        /// <summary>
        /// Decides whether a run may start. It needs systemPath\framework to exist, both tools to
        /// report a version string starting with "22", at least one checkbox not explicitly
        /// unchecked, and framework\arm or framework\arm64 to exist. Each failure shows its own
        /// message box and returns false.
        /// </summary>
        private bool readyToDeodex()
        {
            Log.d(TAG, "readyToDeodex() called");

            if (Directory.Exists(systemPath + @"\framework"))
            {
                try
                {
                    Process baksmaliCheck = new Process
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = java,
                            Arguments = "-jar \"" + baksmaliPath + "\" --version",
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        }
                    };
                    // Each version check waits for its process to exit and then reads only the
                    // first line of its stdout.
                    baksmaliCheck.Start();
                    baksmaliCheck.WaitForExit();

                    Process smaliCheck = new Process
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = java,
                            Arguments = "-jar \"" + smaliPath + "\" --version",
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            CreateNoWindow = true
                        }
                    };
                    smaliCheck.Start();
                    smaliCheck.WaitForExit();

                    // Utils.getSmaliBaksmaliVersion extracts the version from that first line.
                    // Both results must start with "22"; any other prefix fails, including a
                    // higher one.
                    if (Utils.getSmaliBaksmaliVersion(baksmaliCheck.StandardOutput.ReadLine()).StartsWith("22") &&
                        Utils.getSmaliBaksmaliVersion(smaliCheck.StandardOutput.ReadLine()).StartsWith("22"))
                    {
                        // The test is IsChecked == false, so a null (indeterminate) checkbox is
                        // not treated as unchecked here.
                        if (appChkbox.IsChecked == false && frameworkChkbox.IsChecked == false && privAppChkbox.IsChecked == false)
                        {
                            // Nothing selected
                            Log.w(TAG, "No folders selected (no checkboxes checked)");
                            System.Windows.MessageBox.Show("No folders selected!", TITLE);
                            return false;
                        }
                        else if (Directory.Exists(systemPath + @"\framework\arm") || Directory.Exists(systemPath + @"\framework\arm64"))
                        {
                            // Either architecture folder is enough at this point. The per-file
                            // methods later check for the specific folder each file's parent
                            // folder is named after.
                            return true;
                        }
                        else
                        {
                            Log.w(TAG, "Bootclasspath not found!");
                            System.Windows.MessageBox.Show("Bootclasspath not found!", TITLE);
                            return false;
                        }
                    }
                    else
                    {
                        Log.w(TAG, "Smali or baksmali version output does not start with 22");
                        System.Windows.MessageBox.Show("Smali/Baksmali version 2.2 or later needed!", TITLE);
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while starting or reading the version processes, such as java
                    // not being found, ends up here and blocks the run.
                    System.Windows.MessageBox.Show("Error! Do you have Java installed and set in PATH?", TITLE);
                    Log.e(TAG, "EXCEPTION: " + ex.Message);
                    Log.e(TAG, ex.StackTrace);
                    if (ex.InnerException != null)
                    {
                        Log.e(TAG, "Caused by: " + ex.InnerException);
                    }

                    return false;
                }
            }
            else
            {
                // Reached when systemPath is null too, because null + @"\framework" is just
                // @"\framework", which is a different folder.
                System.Windows.MessageBox.Show("Framework folder not found!", TITLE);
                Log.w(TAG, "Framework folder not found");
                return false;
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Makes the window taller when the expander opens, and the collapsed handler below
            // shrinks it again. The two heights are set on Application.Current.MainWindow rather
            // than on this instance.
            Application.Current.MainWindow.Height = 450;
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Height = 304;
        }

        /// <summary>
        /// Keeps the newest log entry in view. Only Add actions scroll, and only to the first item
        /// added; logToTextBox adds one item at a time.
        /// </summary>
        private void logListView_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                this.logListView.ScrollIntoView(e.NewItems[0]);
        }

        /// <summary>
        /// The settings window opens modeless, so the main window stays usable. New paths take
        /// effect at the next deodex click, when deodexBtn_Click reloads them.
        /// </summary>
        private void settingsBtn_Click(object sender, RoutedEventArgs e)
        {
            Log.d(TAG, "settingsBtn_Click() called");

            SettingsWindow settings = new SettingsWindow();
            settings.Show();
        }

        /// <summary>
        /// Adds one row to the on-screen log with the current local time. It touches logListView,
        /// so it must be called on the UI thread, as ProgressChanged and RunWorkerCompleted do.
        /// </summary>
        private void logToTextBox(string desc)
        {
            LogListViewItem item = new LogListViewItem();
            item.Date = DateTime.Now.ToLongTimeString();
            item.Description = desc;
            logListView.Items.Add(item);
        }
    }
}
