using System.Windows.Input;
using GalaSoft.MvvmLight;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    /// <summary>
    /// The pager of a list: rows per page, the page shown and how many there are; the commands are
    /// the list's own.
    /// </summary>
    public class PaginationModel : ObservableObject
    {
        private int _CountPerPage = 20;
        private int _Total;
        private int _PageIndex = 1;
        private int _PageCount;

        public int CountPerPage { get => _CountPerPage; set => Set(ref _CountPerPage, value); }

        public int Total { get => _Total; private set => Set(ref _Total, value); }

        public int PageIndex { get => _PageIndex; private set => Set(ref _PageIndex, value); }

        public int PageCount { get => _PageCount; private set => Set(ref _PageCount, value); }

        public ICommand NavCommand { get; set; }

        public ICommand CountPerPageChangeCommand { get; set; }

        public void FillPages(int total, int page)
        {
            Total = total;
            PageCount = CountPerPage > 0 ? (total + CountPerPage - 1) / CountPerPage : 0;
            PageIndex = page;
        }
    }
}
