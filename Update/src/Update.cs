/*
 * Runs an update pipeline against a remote server. It finds the update endpoints, reads the
 * version notes and the file manifest, and keeps only the files that are missing locally or whose
 * hash differs. Those files are downloaded into a tmp mirror, then swapped into place with a tmp2
 * backup and a rollback. Each stage is a uiprogress subclass that reports through the shared
 * OnProgress callback with status 0 (start, with a total), 1 (one step) and 2 (finish). The stages
 * feed each other in order: updateinterface.connect, updatelist.connect, downloadlist.filter,
 * updateaction.down, then fbupdateutil.backup before fbupdateutil.update. Server replies are read
 * with Util.getValue by key, using numbered keys such as dladdr1 to dladdrN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Update
{
    /// <summary>
    /// 表单Form UI 进度条刷新
    /// </summary>
    /// <param name="status">
    /// 0=开始,整体进度<br/>
    /// 1=一个文件进度<br/>
    /// 2=结束,整体进度<br/>
    /// 80=状态<br/>
    /// -1=error
    /// </param>
    /// <param name="msg">进度提示信息</param>
    /// <param name="len">
    /// statu=0,文件个数<br/>
    /// status!=0,个数<br/>
    /// status==2,保持原来的值
    /// </param>
    public delegate void OnProgressHandler(int status, string msg, int len);

    public delegate bool ProcessWaitHandler(System.Diagnostics.Process Sender);

	/// <summary>
	/// Shared base that gives each stage an optional progress callback; every caller checks it for
	/// null before invoking it.
	/// </summary>
	class uiprogress
	{
		public OnProgressHandler OnProgress;
	}

    #region 获取升级清单

    class updatelist:uiprogress
    {
		/// <summary>
		/// Combined version notes from getinfo, with the escape codes already turned into tabs and
		/// newlines.
		/// </summary>
		public string info;	/// <summary> 更新说明 </summary>
		/// <summary>
		/// Manifest from getlist; each connect replaces it wholesale, so the constructor's empty
		/// list only matters before the first call.
		/// </summary>
		public List<updateitem> list;	/// <summary> 升级文件清单 </summary>
        public updatelist()
        {
            list=new List<updateitem>();
        }



        /// <summary>
        /// 连接,获取升级清单
        /// </summary>
        /// <param name="debug">是否debug</param>
        /// <param name="ver">本地版本信息</param>
        /// <param name="verurl">版本号连接地址</param>
        protected string getinfo(bool debug,string ver,string verurl)
        {
            // The debug flag selects vertype=1 or vertype=0 on the query string.
            string url = verurl + "?ver="+ver;
            if (debug)
                url = url + "&vertype=1";
            else
                url = url + "&vertype=0";

            //升级服务器 取升级列表
            string msg = Update.Util.Fetch(url, 10000, "UTF-8");

            //尝试2次
            for (int recount = 0; recount < 2 && string.IsNullOrEmpty(msg);recount++)
                msg = Update.Util.Fetch(url, 10000, "UTF-8");

            // One initial fetch plus up to two retries gives three attempts in all, each passed
            // 10000; only a null or empty reply triggers a retry.
            if (string.IsNullOrEmpty(msg))
                throw new Exception("没有版本升级信息.");

            //取升级条目数
            string itemcount = Util.getValue(msg, "itemcount");
            if (string.IsNullOrEmpty(itemcount))
                throw new Exception("版本信息记录数为空.");

            int count = 0;
            try
            {
                // Convert.ToInt32 throws on non-numeric text, and the message is rewrapped so the
                // UI can see which field failed. A count of zero skips the loop and returns an
                // empty string.
                count=Convert.ToInt32(itemcount);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("版本信息记录数出错,:{0}", e.Message));
            }


            // Notes for items 1 to count are concatenated with no separator, so each verinfo has
            // to carry its own line breaks as escape codes.
            string info = "";
            //取升级条目
            for (int id = 1; id <= count; id++)
            {
                //编号
                string verno = Util.getValue(msg, "verno" + id);
                string verinfo = Util.getValue(msg, "verinfo" + id);
                if (string.IsNullOrEmpty(verno))
                    throw new Exception(string.Format("版本信息记录号位空.id={0}", id));

                if (string.IsNullOrEmpty(verinfo))
                    throw new Exception(string.Format("版本信息升级说明为空.id={0}", id));

                info=info+verinfo;
            }



            string tab;
            // Character 9 is the tab character.
            tab = ((char)9).ToString();

            //#13 回车、#10 换行 显示为换行
            info = info.Replace("#9", tab);
            // #13#10 is replaced before #13 and #10 alone; otherwise a pair would produce two line
            // breaks. For example, "a#13#10b" becomes a, one newline, b.
            info = info.Replace("#13#10", Environment.NewLine);
            info = info.Replace("#13", Environment.NewLine);
            // #20 is mapped to a tab here, not to a space.
            info = info.Replace("#20", tab);
            info = info.Replace("#10", Environment.NewLine);


			return info;
        }






		#region 压缩包下载

        /// <summary>
        /// 连接服务器,获取升级清单
        /// </summary>
        /// <param name="debug">是否debug</param>
        /// <param name="ver">本地版本信息</param>
        /// <param name="listurl">清单目录连接地址</param>
        public List<updateitem> getlist(bool debug, string ver, string listurl)
        {
            // Builds a fresh list on each call. Any missing or invalid field aborts the whole
            // manifest with an exception naming the item number, so no partial list is returned.
            List<updateitem> needupdatelist = new List<updateitem>();

			//升级服务器 取升级列表
            string msg = Update.Util.Fetch(listurl, 10000, "UTF-8");
            if (string.IsNullOrEmpty(msg))
                throw new Exception("版本升级文件清单为空,或者获取不到");

            //取升级条目数
            string itemcount = Util.getValue(msg, "itemcount");
            if (string.IsNullOrEmpty(itemcount))
                throw new Exception("版本升级件清单项目数为空");

            int count = 0;
            try
            {
                count=Convert.ToInt32(itemcount);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("版本升级文件清单项目数出错,:{0}", e.Message));
            }


            //取升级条目
            for (int id = 1; id <= count; id++)
            {
                updateitem file = new updateitem();

                //下载地址
                file.url = Util.getValue(msg, "dladdr" + id);
                if (string.IsNullOrEmpty(file.url))
                    throw new Exception(string.Format("版本升级文件清单项目{0}下载地址为空", id));
                
                //文件名
                file.name = Util.getValue(msg, "truename" + id);
                if (string.IsNullOrEmpty(file.name))
                    throw new Exception(string.Format("版本升级文件清单项目{0}文件名为空", id));

                //升级目录
                file.path = Util.getValue(msg, "lpath" + id);
                if (string.IsNullOrEmpty(file.path))
                    throw new Exception(string.Format("版本升级文件清单项目{0}路径为空", id));

                // Rejects entries whose lpath and truename resolve outside the working directory,
                // before any download or move uses them.
                if (!isinappdir(file.path, file.name))
                    throw new Exception(string.Format("版本升级文件清单项目{0}路径超出程序目录", id));

                try
                {
                    // If getValue returns null, Convert.ToInt32 gives 0 rather than throwing, so a
                    // missing filever becomes version 0; non-numeric text throws.
                    file.ver = Convert.ToInt32(Util.getValue(msg, "filever" + id));
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("版本升级文件清单项目{0}版本号出错,:{1}",id, e.Message));
                }

                file.hash = Util.getValue(msg, "hash" + id);
                if (string.IsNullOrEmpty(file.hash))
                    throw new Exception(string.Format("版本升级文件清单项目{0}HASH值为空", id));
                
                try
                {
                    // The size feeds updateaction's total download length and the length passed to
                    // the downloader.
                    file.length = Convert.ToInt32(Util.getValue(msg, "size" + id));
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("版本升级文件清单项目{0}文件长度出错,:{1}", id, e.Message));
                }

                needupdatelist.Add(file);
            }

            return needupdatelist;
        }

        /// <summary>
        /// 判断升级文件是否位于程序目录之内
        /// </summary>
        private static bool isinappdir(string relpath, string name)
        {
            // The working directory is normalised and given exactly one trailing separator, so a
            // sibling such as C:\App2 cannot pass the prefix test for C:\App.
            string basedir = Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full;
            try
            {
                // The path is joined by plain concatenation, so lpath is expected to begin and end
                // with a separator; GetFullPath then collapses any .. segments.
                full = Path.GetFullPath(Directory.GetCurrentDirectory() + relpath + name);
            }
            catch (Exception)
            {
                // Paths that GetFullPath cannot parse count as outside the directory.
                return false;
            }
            // Example: working directory C:\App, lpath \bin\ and name a.dll give C:\App\bin\a.dll,
            // which passes; lpath \..\ gives C:\a.dll, which fails. The comparison ignores case.
            return full.StartsWith(basedir, StringComparison.OrdinalIgnoreCase);
        }
        #endregion




		/// <summary>
		/// Reports on a scale of 2: start, one step after the notes, then finish. An exception from
		/// getinfo leaves both fields untouched; one from getlist leaves info updated but list
		/// unchanged.
		/// </summary>
		public void connect(bool debug,string ver, string verurl, string listurl)
		{
            if (OnProgress != null)
                OnProgress(0, "读取版本信息...", 2);
                
			//连接服务器，获取升级到的版本号和介绍
			this.info = getinfo(debug,ver, verurl);
			
            
            if(OnProgress!=null)
                OnProgress(1,"升级清单",1);
            //连接服务器，获取下载清单	
			this.list= getlist(debug, ver, listurl);
            
            if (OnProgress != null)
                OnProgress(2, "成功",2);
		}
    }

    #endregion


    #region 获取升级接口

    /// <summary>
    /// 获取升级接口
    /// </summary>
    class updateinterface : uiprogress
    {
        public string verurl;
        public string listurl;
        public string ver;

        /// <summary>
        /// Resolves verurl, listurl and ver, preferring a local netconfig file and falling back to
        /// the network.
        /// </summary>
        public void connect(string nativever)
        {
            if (OnProgress != null)
                OnProgress(0, "读取接口信息...", 1);

            string url = "https://updates.example/usb.php?vid=&pid=&ver=" + nativever;

            //检查是否有配置文件
            string file = Directory.GetCurrentDirectory() + @"\netconfig";
            // Values from netconfig survive only if both URLs are non-blank; otherwise the network
            // reply overwrites all three.
            if (File.Exists(file))
            {
                string config = "";
                using (StreamReader reader = new StreamReader(@file))
                {
                    config = reader.ReadToEnd();
                }

                this.verurl=Update.Util.getValue(config, "v2zsver");
                this.listurl=Update.Util.getValue(config, "v2zsup");
                this.ver=Update.Util.getValue(config, "v2ver");
            }


            //如果没有，通过网络获取
            if (string.IsNullOrWhiteSpace(this.verurl) || string.IsNullOrWhiteSpace(this.listurl))
            {
                // Same three-attempt pattern as getinfo.
                string rs = Util.Fetch(url, 10000, "UTF-8");
                for (int recount = 0; recount < 2 && string.IsNullOrEmpty(rs); recount++)
                    rs = Util.Fetch(url, 10000, "UTF-8");

                if (string.IsNullOrEmpty(rs))
                {
                    throw new Exception("网络获取升级接口地失败");
                }

                // All three values are overwritten together, including any ver read from the file.
                this.verurl=Util.getValue(rs, "v2zsver");
                this.listurl=Util.getValue(rs, "v2zsup");
                this.ver = Util.getValue(rs, "v2ver");
            }

            // Final check after both sources; ver is not validated and may stay null or blank.
            if (string.IsNullOrWhiteSpace(this.verurl) || string.IsNullOrWhiteSpace(this.listurl))
            {
                throw new Exception("未能获取升级地址");
            }

            if(OnProgress!=null)
                OnProgress(2,"成功",1);
        }

    }

    #endregion

    #region 筛选需要升级的文件

    /// <summary>
    /// 筛选需要升级的文件
    /// </summary>
    class downloadlist : uiprogress
    {
        public List<updateitem> list;

        /// <summary>
        /// Reads ul.list, which updatelist.connect fills. The new list holds the same updateitem
        /// objects as ul.list, not copies.
        /// </summary>
        public void filter(updatelist ul)
        {
            if (OnProgress != null)
                OnProgress(0, "校验...", ul.list.Count);

            list=new List<updateitem>();
            for (int i = 0; i < ul.list.Count; i++)
            {
                // Builds the local path with the same concatenation as isinappdir, so it matches
                // the location that was checked.
                string localfile = Directory.GetCurrentDirectory() + ul.list[i].path + ul.list[i].name;

                //判断文件是否存在 不存在下载
                if (File.Exists(@localfile))
                {
                    //文件存在 判断文件是否需要升级
                    string filehash = FileMD5.SHA1File(localfile);
                    // Upper-casing both sides makes the hash comparison ignore letter case.
                    if (filehash.ToUpper() != ul.list[i].hash.ToUpper())
                    {
						updateitem upitem = new updateitem();
						upitem = ul.list[i];

						list.Add(upitem);//需要更新加入到需要下载的，更新列表
                    }
                }
				else
				{
					//文件不存在，需要更新，加入到下载列表
					updateitem upitem = new updateitem();
					upitem = ul.list[i];
					list.Add(upitem);
				}

                // One progress step per manifest entry, whether or not the file was queued.
                if (OnProgress != null)
                    OnProgress(1, ul.list[i].name, 1);
            }

            if (OnProgress != null)
                OnProgress(2, "完成", ul.list.Count);
        }

    }
    #endregion

    #region 下载

    /// <summary>
    /// 下载的方法
    /// </summary>
    class updateaction : uiprogress
    {
        /// <summary>
        /// 获取临时文件路径
        /// </summary>
        /// <param name="it"></param>
        /// <returns></returns>
        protected string gettmpdir(updateitem it)
        {
            // Downloads are staged under tmp, mirroring each item's lpath; movenew later reads
            // them from there.
            string tmppath = Directory.GetCurrentDirectory() + @"\tmp" + it.path;
            if (!Directory.Exists(tmppath))
                Directory.CreateDirectory(tmppath);
            return tmppath;
        }

        private int fulldownlength;

        /// <summary>
        /// Sums the manifest sizes of the queued files; for example, 1200 and 800 give 2000, which
        /// becomes the progress total.
        /// </summary>
        protected int getdownlength(downloadlist dl)
        {
            int total = 0;

            for (int i = 0; i < dl.list.Count; i++)
            {
                total = total + dl.list[i].length;
            }

            return total;
        }

        public void down(downloadlist dl)
        {
			fulldownlength=getdownlength(dl);

            if (OnProgress != null)
                OnProgress(0, "下载...", fulldownlength);


			xldownload downloader=new xldownload();
			// The downloader's OnData reports go straight to the handler that is set at this
			// moment, using the same status codes.
			if (OnProgress != null)
				downloader.OnData += new OnProgressHandler(OnProgress);


            for (int i = 0; i < dl.list.Count; i++)
            {
                string tmppath=gettmpdir(dl.list[i]);

				// Called for each item with that item's tmp directory, before the item is
				// downloaded.
				downloader.clearmission(tmppath);
				downloader.down(dl.list[i].url, tmppath, dl.list[i].name, dl.list[i].hash, dl.list[i].length);
            }

            if (OnProgress != null)
                OnProgress(2, "完成", fulldownlength);
            
        }
    }
    #endregion



    

    #region 全部升级的方法

    /// <summary>
    /// 流水线
    /// 添加,备份,升级
    /// </summary>
    class fbupdateutil : uiprogress
    {
        /// <summary>
        /// 回滚
        /// </summary>
        /// <param name="fromid">出错的文件序号,恢复它之前的文件</param>
        /// <param name="all">全部文件都已备份时(移动更新出错),恢复全部文件</param>
        protected void rollback(downloadlist dl,int fromid,bool all=false)
        {
            // Walks backwards from fromid-1, or from the last item when all is set, down to 0.
            // Where tmp2 holds a backup, it is copied over the target; otherwise the target was
            // newly added and is deleted. Per-file failures are collected instead of stopping the
            // loop, and the method always ends by throwing.
            if (OnProgress != null)
                OnProgress(0, "出错恢复...", dl.list.Count);
            
            string failed = "";
            for (int i = (all ? dl.list.Count : fromid) - 1; i >= 0; i--)
            {
                string targetpath = Directory.GetCurrentDirectory() + dl.list[i].path;
                string targetfile = targetpath + dl.list[i].name;
                string backuppath = Directory.GetCurrentDirectory() + @"\tmp2" + dl.list[i].path;
                string backupfile = backuppath + dl.list[i].name;

                if (OnProgress != null)
                    OnProgress(1, dl.list[i].name, 1);


                try
                {
                    //判断要恢复的文件是否存在
                    if (File.Exists(backupfile))
                    {
                        File.Copy(backupfile, targetfile, true);
                    }
                    else if (File.Exists(targetfile))
                    {
                        File.Delete(targetfile);//没有旧版本,删除新加的文件
                    }
                }
                catch
                {
                    failed = failed + " " + dl.list[i].name;
                }

            }

            if (OnProgress != null)
                OnProgress(2, "完成",0);

            // Here fromid is the index of the failing item, so the message names that file.
            // Example: fromid 2 without all restores items 1 and 0.
            throw new Exception(string.Format("移动升级文件的时候发生了错误{0}", dl.list[fromid].name)
                + (failed == "" ? "" : ",未能恢复:" + failed));
        }


        /// <summary>
        /// 备份旧文件
        /// </summary>
        /// <returns>-1 成功,>=0 出错的文件序号</returns>
        protected int backupold(downloadlist dl)
        {
            if (OnProgress != null)
                OnProgress(0, "创建备份...", dl.list.Count);


            // errorid doubles as the loop index, so the catch can return the item that threw.
            int errorid = -1;
            try
            {
                for (errorid = 0; errorid < dl.list.Count; errorid++)
                {

                    string targetpath = Directory.GetCurrentDirectory()+ dl.list[errorid].path;
                    string targetfile = targetpath + dl.list[errorid].name;
                    string backuppath = Directory.GetCurrentDirectory() + @"\tmp2" + dl.list[errorid].path;
                    string backupfile = backuppath + dl.list[errorid].name;
                    
                    if (OnProgress != null)
                        OnProgress(1, dl.list[errorid].name, 1);



                    //删除备份的文件
                    if (File.Exists(backupfile)) File.Delete(backupfile);

                    //文件不存在不予处理
                    if (File.Exists(targetfile))
                    {
                        //建立目录
                        if (!Directory.Exists(backuppath)) Directory.CreateDirectory(backuppath);
                        // Moving rather than copying leaves the target path empty, so the later
                        // File.Move in movenew does not meet an existing file. Any stale backup is
                        // deleted first because File.Move throws when the destination exists.
                        File.Move(targetfile, backupfile);//备份旧文件
                    }

                }


                if (OnProgress != null)
                    OnProgress(2, "成功",0);

                
                // -1 means every existing target has moved to tmp2. A target that did not exist is
                // skipped, and rollback later deletes any new file placed there.
                return -1;
            }
            catch
            {
                //备份文件失败
                return errorid;
            }
        }

        /// <summary>
        /// 备份旧文件,回滚.
        /// </summary>
        /// <returns></returns>
        public void backup(downloadlist dl)
        {
            // If item k fails, the items before k are restored; rollback then throws, so backup
            // either returns normally or throws.
            int errorid=backupold(dl);
            if (errorid >= 0)
            {
                rollback(dl,errorid);
            }
        }

        /// <summary>
        /// 移动更新, -1=ok,>=0 错误
        /// </summary>
        /// <returns></returns>
        protected int movenew(downloadlist dl)
        {
            if (OnProgress != null)
                OnProgress(0, "升级...", dl.list.Count);
            
            int errorid = -1;
            try
            {
                for (errorid = 0; errorid < dl.list.Count; errorid++)
                {
                    string targetpath = Directory.GetCurrentDirectory()+ dl.list[errorid].path;
                    string targetfile = targetpath + dl.list[errorid].name;
                    string newpath = Directory.GetCurrentDirectory() + @"\tmp" + dl.list[errorid].path;
                    string newfile = newpath + dl.list[errorid].name;

                    if (OnProgress != null)
                        OnProgress(1, dl.list[errorid].name, 1);

                    //需要建立目录
                    if (!Directory.Exists(targetpath))
                    {
                        Directory.CreateDirectory(targetpath);
                    }
                    // Needs the downloaded file in tmp and no file at the target, which backupold
                    // arranged; the move empties tmp for this item.
                    File.Move(newfile, targetfile);
                }

                if (OnProgress != null)
                    OnProgress(2, "成功",0);
                
                
                return -1;
            }
            catch//升级升级文件的时候发生了错误，回滚的动作
            {
                // Index of the item whose move failed; the items before it are already in place.
                return errorid;
            }
        }

        /// <summary>
        /// 移动更新和回滚
        /// </summary>
        /// <returns></returns>
        public void update(downloadlist dl)
        {
            int errorid = movenew(dl);
            if (errorid>=0)
            {
                // all=true restores every item, because backupold moved every original into tmp2,
                // including those after the failing index.
                rollback(dl,errorid,true);
            }
        }

    }

    #endregion
}
