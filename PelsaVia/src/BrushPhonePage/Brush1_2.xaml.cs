/*
 * Shows the ROM chosen on the parent brush page in a list view with two labels, and hosts a fresh
 * PhonePage in an inner frame. The list view is bound to the shared RomBindingList.romBindingList,
 * and items raised through RomBindingList.addEvent are added on the list view's dispatcher thread.
 * On load the page shows the wipe, backup and OK controls of BrushPhone_Brush. The button hides
 * them again and switches the parent to "setp1_1".
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PelsaVia.mySystem;
using PelsaVia.bind;

namespace PelsaVia.BrushPhonePage
{
    /// <summary>
    /// Brush1_2.xaml 的交互逻辑
    /// </summary>
    public partial class Brush1_2 : Page
    {




        public PhonePage phonePage;

        /// <summary>
        /// Static, so each new page rebinds it to its own label1 and the last constructed page owns
        /// it; romLabel2 belongs to each instance.
        /// </summary>
        public static BindingClass<string> romLabel1;
        public BindingClass<string> romLabel2;

        public ObservableCollection<RomBinding> romList = new ObservableCollection<RomBinding>();

        BrushPhone_Brush brushPage;
        public Brush1_2(BrushPhone_Brush bPage)
        {
            InitializeComponent();
            this.listView1.ItemsSource = RomBindingList.romBindingList;
            // Items announced by RomBindingList from any thread go through addApplication, which
            // moves the Add onto the UI thread.
            RomBindingList.addEvent += addApplication;
            brushPage = bPage;
            romLabel1 = new BindingClass<string>(this.label1, "");
            romLabel2 = new BindingClass<string>(this.label2, "");
        }
        /// <summary>
        /// Makes column 0 fill whatever width the other columns leave: a 500-wide list with columns
        /// of 100 and 150 gives column 0 a width of 250.
        /// </summary>
        private void listView1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                GridView gridView = this.listView1.View as GridView;
                double otherColumnsWidth = 0;
                for (int i = 0; i < gridView.Columns.Count; i++)
                {
                    if (i != 0)
                        otherColumnsWidth = otherColumnsWidth + gridView.Columns[i].Width;
                }
                gridView.Columns[0].Width = listView1.ActualWidth - otherColumnsWidth;
            }
        }


        public delegate void UpdateUIDelegate(RomBinding app);//声明一个委托
        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the caller waits until update has added the item;
        /// any exception is only written to the debug output.
        /// </summary>
        public void addApplication(RomBinding app)
        {
            try
            {
                //这里主线程中执行更新UI的方法
                listView1.Dispatcher.Invoke(new UpdateUIDelegate(update), app);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }

        private void update(RomBinding app)
        {
            RomBindingList.romBindingList.Add(app);
        }

        /// <summary>
        /// Undoes what Page_Loaded shows, so the three parent controls are visible only while this
        /// step is displayed.
        /// </summary>
        private void Button1_2_Click(object sender, RoutedEventArgs e)
        {
            BrushPhone_Brush.ChangePage("setp1_1");
            BrushPhone_Brush.WipeVisibility.Value = "Hidden";
            BrushPhone_Brush.BackupVisibility.Value = "Hidden";
            BrushPhone_Brush.buttonOK.Value = "Hidden";
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            BrushPhone_Brush.WipeVisibility.Value = "Visible";
            BrushPhone_Brush.BackupVisibility.Value = "Visible";
            BrushPhone_Brush.buttonOK.Value ="Visible";

            romLabel1.Value = "[示例工作室]" + brushPage.RomName;
            // With no known Android version, label2 keeps its earlier text.
            if (!string.IsNullOrEmpty(PhoneInfos.Version))
            {
                romLabel2.Value = "Android " + PhoneInfos.Version;
            }

            // Each load builds a new PhonePage instead of reusing the one in the field.
            phonePage = new PhonePage();
            frame1.NavigationService.Navigate(phonePage);
        }
    }
}
