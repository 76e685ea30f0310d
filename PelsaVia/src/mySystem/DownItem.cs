/*
 * Describes one download: the source Url, a FileName and the full save path FileAllName. Execute
 * hands the item to the shared DownList.g_DownList, and the item is marked as running only when
 * that list accepts it.
 */
using System.Diagnostics;
namespace PelsaVia.mySystem
{
    class DownItem: ProgressItem
    {
        private string url;
        /// <summary>
        /// 下载地址
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }
        private string fileName;
        /// <summary>
        /// 保存文件名
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        private string fileAllName;
        /// <summary>
        /// 保存文件绝对路径
        /// </summary>
        public string FileAllName
        {
            get { return fileAllName; }
            set { fileAllName = value; }
        }
        /// <summary>
        /// Runing is set only when AddDwonItem returns true. If the list refuses the item, it stays
        /// in its previous state.
        /// </summary>
        public override void Execute()
        {
           
            if (DownList.g_DownList.AddDwonItem(this))
            {
                this.Runing = true;
            }
            Debug.WriteLine("实现DownItem类的DoAction方法");
        } 
    }

   
}
