/*
 * Keeps one static list of handle entries shared across the process, starting with a single empty
 * entry so its count begins at one.
 */
using System.Collections.ObjectModel;

namespace Bratalia.Demo.Core.Usb.FT260
{
    public class FT260_DatabaseManager
    {
        //FT260 IntPtr Handler
        public static ObservableCollection<FT260_Database> _DatabaseFT260Handler = new ObservableCollection<FT260_Database> { new FT260_Database() };

        /// <summary>
        /// Returns the shared collection itself, so callers see later adds and clears.
        /// </summary>
        public static ObservableCollection<FT260_Database> GetFT260Handler()
        {
            return _DatabaseFT260Handler;
        }

        public static void AddFT260Handler(FT260_Database ft260handler)
        {
            _DatabaseFT260Handler.Add(ft260handler);
        }

        public static void ClearFT260Handler()
        {
            _DatabaseFT260Handler.Clear();
        }
    }
}
