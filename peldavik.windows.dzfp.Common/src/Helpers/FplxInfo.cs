/*
 * Holds a name and code pair as a bindable view model. Each property setter stores the value and
 * raises PropertyChanged, including when the constructor sets it.
 */
using GalaSoft.MvvmLight;

namespace peldavik.windows.dzfp.Common.Helpers
{
	public class FplxInfo : ViewModelBase
	{
		public string _Name = "";

		public string _Code = "";

		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				_Name = value;
				RaisePropertyChanged("Name");
			}
		}

		public string Code
		{
			get
			{
				return _Code;
			}
			set
			{
				_Code = value;
				RaisePropertyChanged("Code");
			}
		}

		public FplxInfo(string name, string code)
		{
			Name = name;
			Code = code;
		}
	}
}
