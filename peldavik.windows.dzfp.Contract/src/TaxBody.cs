/*
 * JSON container for a Billingstation list and a Taxmech list, which Json.NET reads and writes
 * through the private fields under the keys billingstation and taxmech. The class implements
 * INotifyPropertyChanged, but neither list setter calls OnPropertyChanged, so replacing a list
 * raises no event. Changes inside each Taxmech are reported by that item's own notifications.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace peldavik.windows.dzfp.Contract.Models
{
    public class TaxBody : System.ComponentModel.INotifyPropertyChanged
    {
        [JsonProperty(PropertyName = "billingstation")]
        private List<Billingstation> _billingstations;
        public List<Billingstation> Billingstations
        {
            get
            {
                return _billingstations;
            }
            set
            {
                _billingstations = value;
            }
        }

        [JsonProperty(PropertyName = "taxmech")]
        private List<Taxmech> _taxmechs;
        public List<Taxmech> TaxMechs
        {
            get
            {
                return _taxmechs;
            }
            set
            {
                _taxmechs = value;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
