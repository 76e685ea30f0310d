using System;



namespace Update
{
    /// <summary>
    /// 升级包
    /// </summary>
    class updateitem
    {
        public string url;		//下载地址
        public string path;		//应用相对目录
        public string name;		//文件名
        public string hash;		//文件hash
        public Int32 ver;		//文件版本号
        /// <summary>
        /// Int32 caps this size at 2,147,483,647.
        /// </summary>
        public Int32 length;		//文件大小

    }
}
