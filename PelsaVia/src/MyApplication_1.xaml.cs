/*
 * Shows a list of applications and lets the user queue APK downloads or local installs. Items
 * arrive through addPhoneApplication, which hands each one to the UI thread through the dispatcher
 * before adding it to appList, the collection listView1 displays. The select-all checkbox and row
 * clicks both set each item's IsSelected, and the shared rowJustDeselected flag keeps a single-row
 * deselect from clearing every row. The folder and file buttons copy each chosen APK to a uniquely
 * named temp file under the data path and queue that copy for install.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using PelsaVia.bind;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using PelsaVia.mySystem;

namespace PelsaVia
{
    /// <summary>
    /// MyApplication.xaml 的交互逻辑
    /// </summary>
    public partial class MyApplication_1 : Page
    {//已安装的应用
        public ObservableCollection<ApplicationBinding> appList = new ObservableCollection<ApplicationBinding>();
        private ObservableCollection<PackageApplicationBinding> PackageList = new ObservableCollection<PackageApplicationBinding>();
        MainWindow mainPage;
        /// <summary>
        /// Each BindingClass makes itself the DataContext of the element passed in, so these fields
        /// are how the page changes those elements' bound values.
        /// </summary>
        public BindingClass<String> packageNameLabel;
        public BindingClass<String> packageNumLabel;
        public BindingClass<bool> checkboxAll;

        private delegate void DoTask(string label);

        public MyApplication_1(MainWindow main)
        {
            InitializeComponent();
            this.mainPage = main;
            listView1.ItemsSource = appList;
            PackageView2.ItemsSource = PackageList;
            packageNameLabel = new BindingClass<String>(PackageNameLabel, "");
            packageNumLabel = new BindingClass<String>(PackageNumLabel, "");

            checkboxAll = new BindingClass<bool>(chkSelectAll, true);
        }
        private void listView1_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                // Column 1 gets whatever width the other columns leave, and it is left out of the
                // sum so its own old width is not subtracted from itself; a 600-wide list whose
                // other columns total 100 + 80 + 120 = 300 gives column 1 a width of 300. This
                // expects View to be a GridView with at least two columns.
                GridView gv = listView1.View as GridView;
                double width = 0;
                for (int i = 0; i < gv.Columns.Count; i++)
                {
                    if (i != 1)
                        width += gv.Columns[i].Width;//不能用 GridView.ActualWidth 。。。
                }
                double columnWidth = listView1.ActualWidth - width;
                gv.Columns[1].Width = columnWidth;
            }
        }
        /// <summary>
        /// Set by the row click handler just before it unchecks the select-all box, so the
        /// Unchecked handler that follows clears the flag and returns instead of deselecting every
        /// row.
        /// </summary>
        Boolean rowJustDeselected = false;
        private void chkSelectAll_checked(object sender, RoutedEventArgs e)
        {
            rowJustDeselected = false;
            // With no rows there is nothing to change; the count is read from the list view, while
            // the loop walks appList, the collection it shows.
            if (listView1.Items.Count < 1)
                return;
            foreach (ApplicationBinding app in appList)
            {
                app.IsSelected = true;

            }
        }
        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            if (rowJustDeselected)
            {
                rowJustDeselected = false;
                return;
            }
            if (listView1.Items.Count < 1)
                return;

            foreach (ApplicationBinding app in appList)
            {
                app.IsSelected = false;
            }

        }
    
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }
        public delegate void UpdateUIDelegate(ApplicationBinding app);
        public void addPhoneApplication(ApplicationBinding app)
        {
            try
            {
                // Dispatcher.Invoke runs update on the thread that owns listView1 and blocks the
                // caller until the item is added, because a bound ObservableCollection must be
                // changed on that thread. Any exception is only written to debug output, and the
                // item is not added.
                UpdateUIDelegate ud = new UpdateUIDelegate(update);
                listView1.Dispatcher.Invoke(ud, app);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
            }
        }
        private void update(ApplicationBinding app)
        {
            appList.Add(app);
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            foreach (ApplicationBinding app in appList)
            {
                if (app.IsSelected==true)
                {
                    // Each selected item is saved as <data path>\APK\<Name>.apk, so an item named
                    // Foo goes to ...\APK\Foo.apk, and two items with the same Name share one
                    // target file.
                    string url = app.ItemdLaddr;
                    String appName = app.Name;
                    String fileName = mySystem.Util.GetWebFileAllName(url);
                    string type = ".apk";
                    fileName = appName + type;
                    TaskList.Append(new ApkDownloadItem(app.ItemIcon, url,
                        app.Name, MyPath.getDataPath() + "\\APK\\" + fileName, ""), true);
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "请选择一个批量安装目录";
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            FindFile(dlg.SelectedPath);
        }
        public void FindFile(string dirPath)
        {
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            try
            {
                // Only the top-level folder is searched. The extension test below skips files such
                // as a.apkx, which a three-letter wildcard like *.apk also matches.
                FileInfo[] files = dir.GetFiles("*.apk");

                foreach (FileInfo fileInfo in files)
                {
                    string name = Path.GetFileNameWithoutExtension(dir + "\\" + fileInfo.ToString());
                    // The original name without extension labels the install item, since the copy
                    // itself gets a temp name.
                    string packageName = name;//应用名
                    string path = dir + "\\" + fileInfo.ToString();//路径
                    String fileNameNoExt = name;
                    string extension = System.IO.Path.GetExtension(path);//扩展名
                    int k = 1;
                    if (extension.ToLower() != ".apk")
                    {
                        continue;
                    }
                    name = "tem";
                    fileNameNoExt = name;
                    path = MyPath.getDataPath() + "\\APK\\temp\\tem.apk";
                    // Picks the first free temp name: tem.apk, then tem_1.apk, tem_2.apk and so
                    // on. So if tem.apk and tem_1.apk exist, the copy goes to tem_2.apk.
                    while (MyPath.SearchFile(path))
                    {
                        name = fileNameNoExt + "_" + k;
                        path = System.IO.Path.GetDirectoryName(path) + "\\" + name + extension;
                        k += 1;
                    }

                    if (!Directory.Exists(Path.GetDirectoryName(path)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                    }
                    // The APK is copied, overwriting any file there, before it is queued, so the
                    // install item works on the copy rather than on the chosen file.
                    File.Copy(dir + "\\" + fileInfo.ToString(), path, true);
                    TaskList.Append(new APKLocalInstallItem(path, packageName), true);
                
                }
            
            }
            catch (Exception e)
            {
                // An exception ends the whole scan: files already queued stay queued, and the rest
                // are skipped.
                Debug.WriteLine(e.Message);
            }
        }

        private void listView1_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            #region
            // SelectedItem is matched by reference; when no row is selected it is null and nothing
            // changes.
            ApplicationBinding app = (ApplicationBinding)listView1.SelectedItem;
            foreach (ApplicationBinding item in appList)
            {
                if (app == item)
                {
                    item.IsSelected = !item.IsSelected;
                    if (!item.IsSelected)
                    {
                        // The flag must be set before checkboxAll.Value changes, because that
                        // change is what can raise the Unchecked handler that reads it.
                        rowJustDeselected = true;
                        checkboxAll.Value = false;
                    }
                }
            }
            #endregion
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();

          
            fileDialog.InitialDirectory = MyPath.getDataPath() + "\\APK";
            fileDialog.Filter = "APK files (*.apk)|*.apk";
            fileDialog.FilterIndex = 1;
            fileDialog.RestoreDirectory = true;

            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;


            String name = Path.GetFileNameWithoutExtension(fileDialog.FileName);
            String packageName = name;//应用名
            String path = fileDialog.FileName;//路径

            String fileNameNoExt = name;
            string extension = System.IO.Path.GetExtension(path);//扩展名
            int k = 1;
            if (extension.ToLower() != ".apk")
            {
                return;
            }
            name = "tem";
            fileNameNoExt = name;
            // Same temp naming, copy and queuing as FindFile, for the single chosen file.
            path = MyPath.getDataPath() + "\\APK\\temp\\tem.apk";
            while (MyPath.SearchFile(path))
            {
                name = fileNameNoExt + "_" + k;
                path = System.IO.Path.GetDirectoryName(path) + "\\" + name + extension;
                k += 1;
            }
          
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }
            
            File.Copy(fileDialog.FileName, path, true);
            TaskList.Append(new APKLocalInstallItem(path, packageName), true);

        }
    }
}
