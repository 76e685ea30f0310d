/*
 * Fetches the application listing for one group in the background, parses indexed fields out of
 * the reply and raises addEvent once per named item. Fetch failures and parse errors end the run
 * quietly, with the exception text written to debug output.
 */
using System;
using System.Windows;
using PelsaVia.bind;
using PelsaVia.mySystem;

namespace PelsaVia.thread
{
    class PhoneApplicationThread:MyThread
    {
        public event addPhoneApplicationHandler addEvent;
        private string groupID;

        public PhoneApplicationThread(string GroupID) {
            this.groupID = GroupID;
        }

        public override void run()
        {
            try
            {
                string result = Util.Fetch("http://store.example/plus/zstc.php?typeid=" + groupID, 5000, "UTF-8");
                if (!string.IsNullOrEmpty(result))
                {
                    // The reply carries a count followed by fields suffixed 1 to count; with count
                    // 3, itemname1 through itemname3 are read. A missing count ends the run, and a
                    // non-numeric one throws and is caught below.
                    string countText = MatchString.getValue(result, "itemcount");
                    if (countText == "") return;
                    int count=Convert.ToInt32(countText);
                    for (int i = 1; i <= count; i++)
                    {
                        // The shared IsStop flag is checked before each item, so setting it stops
                        // the listing between items.
                        if (GlobalVariableClass.IsStop){
                            break;
                        }
                        string name = MatchString.getValue(result, "itemname" + i);
                        string page_url = MatchString.getValue(result, "itemurl" + i);
                        string dlurl = MatchString.getValue(result, "itemdladdr" + i);
                        string iconUrl = MatchString.getValue(result, "itemicon" + i);
                        string requirement = MatchString.getValue(result, "itemtext" + i);
                        string size = MatchString.getValue(result, "itemsize" + i);
                        string rank = MatchString.getValue(result, "itemrank" + i);
                        // Entries with an empty name are skipped without ending the loop, and the
                        // icon is fetched synchronously for each named entry.
                        if (name != "")
                        {
                            ApplicationBinding info = new ApplicationBinding();
                            info.IsSelected = true;
                            info.Name =name;
                            info.ItemUrl = page_url;
                            info.ItemIcon = iconUrl;
                            info.ItemdLaddr = dlurl;
                            info.Pri=requirement;
                            info.ItemSzie=size;
                            info.ItemRank = rank;
                            info.MyIcon = Util.FetchIcon(iconUrl);

                            // With no subscriber, the loop ends instead of building further items.
                            if (addEvent != null)
                            {
                                System.Diagnostics.Debug.WriteLine(groupID+"----------------------------"+ name);
                                addEvent.Invoke(info);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex){
                System.Diagnostics.Debug.WriteLine("异常------------------PhoneApplicationThread:" + ex.Message);
            }
        }
        
    }
}
