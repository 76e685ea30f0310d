/*
 * The updater window. It reads an optional DEBUG flag and a /ver value from the command line and
 * builds a progress bar, a status label and a read-only notes box in code. Once the window is
 * shown, run starts on a background thread and works in order. It connects updateinterface with
 * the version, and passes that object's verurl and listurl to updatelist. It shows the notes from
 * updatelist, filters them into downloadlist, and downloads. Last it runs backup and then update.
 * Each step reports through onprogress, which moves onto the UI thread, and the first exception
 * stops the chain and shows in red.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Update
{
    /// <summary>
    /// 升级窗口: 进度条,状态,更新说明
    /// </summary>
    public class Form1 : Form
    {
        private ProgressBar progressBar;
        private Label statusLabel;
        private TextBox infoBox;

        private bool debug;	//是否debug
        private string ver = "";	//本地版本号

        public Form1(string[] args)
        {
            //参数: [DEBUG] /ver 版本号
            if (args.Length > 0)
                debug = (args[0].ToUpper() == "DEBUG");
            int i = Array.IndexOf(args, "/ver");
            if (i >= 0 && i + 1 < args.Length)
                ver = args[i + 1];

            Text = "软件升级";
            ClientSize = new Size(420, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            progressBar = new ProgressBar();
            progressBar.SetBounds(12, 12, 396, 22);

            statusLabel = new Label();
            statusLabel.SetBounds(12, 40, 396, 20);

            infoBox = new TextBox();
            infoBox.Multiline = true;
            infoBox.ReadOnly = true;
            infoBox.ScrollBars = ScrollBars.Vertical;
            infoBox.SetBounds(12, 66, 396, 182);

            Controls.Add(progressBar);
            Controls.Add(statusLabel);
            Controls.Add(infoBox);

            // Starting the thread in Shown means the window handle exists before the thread's
            // first Invoke. IsBackground lets the process end if the window closes mid-update.
            Shown += delegate { new Thread(run) { IsBackground = true }.Start(); };
        }

        /// <summary>
        /// 升级流程(后台线程)
        /// </summary>
        private void run()
        {
            OnProgressHandler progress = new OnProgressHandler(onprogress);
            try
            {
                updateinterface ui = new updateinterface();
                ui.OnProgress = progress;
                ui.connect(ver);

                updatelist ul = new updatelist();
                ul.OnProgress = progress;
                // updatelist needs the addresses that updateinterface.connect filled in, so the
                // two calls cannot change places.
                ul.connect(debug, ver, ui.verurl, ui.listurl);
                Invoke(new MethodInvoker(delegate { infoBox.Text = ul.info; }));

                downloadlist dl = new downloadlist();
                dl.OnProgress = progress;
                dl.filter(ul);

                updateaction ua = new updateaction();
                ua.OnProgress = progress;
                ua.down(dl);

                fbupdateutil fu = new fbupdateutil();
                fu.OnProgress = progress;
                fu.backup(dl);
                fu.update(dl);
            }
            catch (Exception e)
            {
                // Status -1 turns the label red and adds an error prefix; the bar keeps its value.
                progress(-1, e.Message, 0);
            }
        }

        /// <summary>
        /// 刷新进度(转到UI线程)
        /// </summary>
        private void onprogress(int status, string msg, int len)
        {
            Invoke(new MethodInvoker(delegate
            {
                switch (status)
                {
                    case 0:
                        // Status 0 resets the bar for a new phase of len units. A len of zero or
                        // less becomes 1.
                        progressBar.Maximum = Math.Max(len, 1);
                        progressBar.Value = 0;
                        break;
                    case 1:
                        // Status 1 adds len units, capped at Maximum so the setter cannot throw:
                        // at 95 of 100, adding 10 gives 100.
                        progressBar.Value = Math.Min(progressBar.Value + len, progressBar.Maximum);
                        break;
                    case 2:
                        progressBar.Value = progressBar.Maximum;
                        break;
                    case -1:
                        statusLabel.ForeColor = Color.Red;
                        msg = "错误: " + msg;
                        break;
                }
                // Every status, unknown ones included, replaces the label text.
                statusLabel.Text = msg;
            }));
        }
    }
}
