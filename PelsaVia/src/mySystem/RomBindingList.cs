/*
 * Holds one shared observable list of ROM entries and a static event through which new entries are
 * announced.
 */
using System.Collections.ObjectModel;
using PelsaVia.bind;

namespace PelsaVia.mySystem
{
    public class RomBindingList:ObservableCollection<RomBinding>
    {
        /// <summary>
        /// 向roms插入子项
        /// </summary>
        public static void Append(RomBinding rom)
        {
            // Append does not add to the collection itself. Subscribers to addEvent receive the
            // entry, and with no subscribers it is dropped.
            if (addEvent != null)
            {
                addEvent.Invoke(rom);
            }           
        }

        public delegate void addRomApplicationHandler(RomBinding app);
        public static event addRomApplicationHandler addEvent;

        public static RomBindingList romBindingList {
            get {
                return List;
            }
        }
        protected static RomBindingList List = new RomBindingList();
    }
}
