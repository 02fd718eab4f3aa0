/*
 * Two printer configuration models. PrinterSetting puts its JSON attributes on private fields and
 * marks every public property JsonIgnore, so the keys come from the fields and each value is
 * written once. PrintSetting is a binding model: each setter stores its value and then raises
 * PropertyChanged with the property's name. It keeps printer names for several document kinds,
 * each with its own left and top margin. All of PrintSetting's margins are strings, while
 * PrinterSetting's Left and Top are ints.
 */
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class PrinterSetting
    {
        /// <summary>
        /// Json.NET honours JsonProperty on private fields, so these six fields are what gets
        /// written and read, under the lowercase names given.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        private string _name;
        [JsonProperty(PropertyName = "desc")]
        private string _desc;
        [JsonProperty(PropertyName = "version")]
        private string _version;
        [JsonProperty(PropertyName = "enable")]
        private string _enable;
        /// <summary>
        /// An int here, whereas PrintSetting keeps every margin as a string.
        /// </summary>
        [JsonProperty(PropertyName = "left")]
        private int _left; //左边界
        [JsonProperty(PropertyName = "top")]
        private int _top; //上边界
        /// <summary>
        /// JsonIgnore keeps the wrapper properties out of the JSON. Without it, each value would be
        /// emitted a second time under the property's own name.
        /// </summary>
        [JsonIgnore]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        [JsonIgnore]
        public string Desc
        {
            get
            {
                return _desc;
            }
            set
            {
                _desc = value;
            }
        }
        [JsonIgnore]
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }
        [JsonIgnore]
        public string Enable
        {
            get
            {
                return _enable;
            }
            set
            {
                _enable = value;
            }
        }
        [JsonIgnore]
        public int Left
        {
            get
            {
                return _left;
            }
            set
            {
                _left = value;
            }
        }
        [JsonIgnore]
        public int Top
        {
            get
            {
                return _top;
            }
            set
            {
                _top = value;
            }
        }
    }

    /// <summary>
    /// Each setter assigns first and notifies second, so a handler that reads the property inside
    /// PropertyChanged sees the new value. No setter compares against the old value, so assigning
    /// an unchanged value still raises the event.
    /// </summary>
    [System.Serializable()]
    public class PrintSetting : System.ComponentModel.INotifyPropertyChanged
    {
        ///普通发票
        private string _PrinterName;
        /// <summary>
        /// The printer name for one document kind. Each kind has its own name property, so printing
        /// code must choose the property that matches the document it prints.
        /// </summary>
        public string PrinterName
        {
            set
            {
                _PrinterName = value;
                // The string passed here must match the property name exactly, because bindings
                // look up the change by name. A mismatch leaves bound views showing the old value.
                OnPropertyChanged("PrinterName");
            }
            get
            {
                return _PrinterName;
            }
        }

        //卷票
        private string _PrinterNameZP;
        /// <summary>
        /// Same store-then-notify pattern as PrinterName, under its own property name.
        /// </summary>
        public string PrinterNameZP
        {
            set
            {
                _PrinterNameZP = value;
                OnPropertyChanged("PrinterNameZP");
            }
            get
            {
                return _PrinterNameZP;
            }
        }

        //机动车
        private string _PrinterNameJDC;
        public string PrinterNameJDC
        {
            set
            {
                _PrinterNameJDC = value;
                OnPropertyChanged("PrinterNameJDC");
            }
            get
            {
                return _PrinterNameJDC;
            }
        }

        //二手车
        private string _PrinterNameESC;
        public string PrinterNameESC
        {
            set
            {
                _PrinterNameESC = value;
                OnPropertyChanged("PrinterNameESC");
            }
            get
            {
                return _PrinterNameESC;
            }
        }

        /// <summary>
        /// Same store-then-notify pattern as the other printer names; this one has no description
        /// in the code.
        /// </summary>
        private string _PrinterNameJP;
        public string PrinterNameJP
        {
            set
            {
                _PrinterNameJP = value;
                OnPropertyChanged("PrinterNameJP");
            }
            get
            {
                return _PrinterNameJP;
            }
        }

        //普通清单
        private string _PrinterNamePTQD;
        public string PrinterNamePTQD
        {
            set
            {
                _PrinterNamePTQD = value;
                OnPropertyChanged("PrinterNamePTQD");
            }
            get
            {
                return _PrinterNamePTQD;
            }
        }

        //清单（卷票）
        private string _PrinterNameZPQD;
        public string PrinterNameZPQD
        {
            set
            {
                _PrinterNameZPQD = value;
                OnPropertyChanged("PrinterNameZPQD");
            }
            get
            {
                return _PrinterNameZPQD;
            }
        }


        /// <summary>
        /// A bool field starts false, so a new PrintSetting has both bPrint and bVertical off until
        /// they are set.
        /// </summary>
        private bool _bPrint;
        public bool bPrint
        {
            set
            {
                _bPrint = value;
                OnPropertyChanged("bPrint");
            }
            get
            {
                return _bPrint;
            }
        }

        //打印方向是否垂直
        private bool _bVertical;
        /// <summary>
        /// Notifies under the name bVertical, which matches the property's lowercase-b spelling.
        /// </summary>
        public bool bVertical
        {
            set
            {
                _bVertical = value;
                OnPropertyChanged("bVertical");
            }
            get
            {
                return _bVertical;
            }
        }

        //左边界
        private string _lMargin;
        /// <summary>
        /// Margins are strings, and every margin is null on a new instance. Code that converts them
        /// to numbers must handle null, empty and non-numeric text itself, because nothing here
        /// validates them.
        /// </summary>
        public string LMargin
        {
            set
            {
                _lMargin = value;
                OnPropertyChanged("LMargin");
            }
            get
            {
                return _lMargin;
            }
        }

        //上边界
        private string _tMargin;
        public string TMargin
        {
            set
            {
                _tMargin = value;
                OnPropertyChanged("TMargin");
            }
            get
            {
                return _tMargin;
            }
        }


        //左边界
        private string _lMarginZP;
        /// <summary>
        /// Margin pair for the kind named by the ZP suffix, kept apart from LMargin and TMargin so
        /// that each kind can be offset independently.
        /// </summary>
        public string LMarginZP
        {
            set
            {
                _lMarginZP = value;
                OnPropertyChanged("LMarginZP");
            }
            get
            {
                return _lMarginZP;
            }
        }

        //上边界
        private string _tMarginZP;
        public string TMarginZP
        {
            set
            {
                _tMarginZP = value;
                OnPropertyChanged("TMarginZP");
            }
            get
            {
                return _tMarginZP;
            }
        }

        //机动车上边界
        private string _tMarginJDC;
        /// <summary>
        /// The JDC margins are declared top before left, unlike the first pairs; the order has no
        /// effect on behaviour.
        /// </summary>
        public string TMarginJDC
        {
            set
            {
                _tMarginJDC = value;
                OnPropertyChanged("TMarginJDC");
            }
            get
            {
                return _tMarginJDC;
            }
        }

        //机动车左边界
        private string _lMarginJDC;
        public string LMarginJDC
        {
            set
            {
                _lMarginJDC = value;
                OnPropertyChanged("LMarginJDC");
            }
            get
            {
                return _lMarginJDC;
            }
        }

        //二手车上边界
        private string _tMarginESC;
        public string TMarginESC
        {
            set
            {
                _tMarginESC = value;
                OnPropertyChanged("TMarginESC");
            }
            get
            {
                return _tMarginESC;
            }
        }
        //二手车左边界
        private string _lMarginESC;
        public string LMarginESC
        {
            set
            {
                _lMarginESC = value;
                OnPropertyChanged("LMarginESC");
            }
            get
            {
                return _lMarginESC;
            }
        }

        /// <summary>
        /// TopMarginJS and LeftMarginJS follow the same pattern but use the full Top/Left spelling.
        /// Bindings must use these exact names.
        /// </summary>
        private string _TopMarginJS;
        public string TopMarginJS
        {
            set
            {
                _TopMarginJS = value;
                OnPropertyChanged("TopMarginJS");
            }
            get
            {
                return _TopMarginJS;
            }
        }
        private string _LeftMarginJS;
        public string LeftMarginJS
        {
            set
            {
                _LeftMarginJS = value;
                OnPropertyChanged("LeftMarginJS");
            }
            get
            {
                return _LeftMarginJS;
            }
        }

        //普通清单上边界
        private string _tMarginPTQD;
        public string TMarginPTQD
        {
            set
            {
                _tMarginPTQD = value;
                OnPropertyChanged("TMarginPTQD");
            }
            get
            {
                return _tMarginPTQD;
            }
        }

        //普通清单左边界
        private string _lMarginPTQD;
        public string LMarginPTQD
        {
            set
            {
                _lMarginPTQD = value;
                OnPropertyChanged("LMarginPTQD");
            }
            get
            {
                return _lMarginPTQD;
            }
        }

        //卷票清单上边界
        private string _tMarginZPQD;
        public string TMarginZPQD
        {
            set
            {
                _tMarginZPQD = value;
                OnPropertyChanged("TMarginZPQD");
            }
            get
            {
                return _tMarginZPQD;
            }
        }

        //卷票清单左边界
        private string _lMarginZPQD;
        public string LMarginZPQD
        {
            set
            {
                _lMarginZPQD = value;
                OnPropertyChanged("LMarginZPQD"); 
            }
            get
            {
                return _lMarginZPQD;
            }
        }

        /// <summary>
        /// 定义一个PropertyChanged 事件，用来通知属性的值发生了改变 
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 定义了一个OnPropertyChanged 方法，继承INotifyPropertyChanged 后会自动生成
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // Checks for subscribers first, so setting a property with nobody listening only
            // stores the value. The method is protected and not virtual, so a subclass can raise
            // the event but cannot change how it is raised.
            if (PropertyChanged != null)
            {
                //申明一个PropertyChangedEventArgs 对象并把属性名称做为参数给它
                System.ComponentModel.PropertyChangedEventArgs e =
                    new System.ComponentModel.PropertyChangedEventArgs(propertyName);

                //调用PropertyChanged 用来通知属性的值发生了改变 
                PropertyChanged(this, e);
            }
        }
    }
}
