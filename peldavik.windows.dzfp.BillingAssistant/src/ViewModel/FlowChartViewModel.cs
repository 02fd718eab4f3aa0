/*
 * Runs a three-step setup wizard: invoice settings, print settings, then a tax loading page. The
 * constructor shows step 0 and picks a device-specific card settings view model from the service
 * locator by device name; that object becomes the DataContext of every step page. Next runs on a
 * pool thread: JudgeStep applies or saves the current step through cardSetting, and StepIndex
 * advances only when that returns true. UpdateStepContent marshals page and button changes onto
 * the UI dispatcher, since it is called from both threads.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Input;
using System.Windows;

using peldavik.windows.dzfp.BillingAssistant.Exceptions;
using peldavik.windows.dzfp.BillingAssistant.Views;
using peldavik.windows.dzfp.BillingAssistant.Views.Components;
using Hxzt;

using peldavik.windows.dzfp.Contract.Models;
using NLog;
using CommonServiceLocator;
using peldavik.windows.dzfp.BillingAssistant.Common.Helper;
using peldavik.windows.dzfp.Common.Helpers;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    public class FlowChartViewModel : ViewModelBase
    {
        private readonly static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The first two step pages are built once and reused on every visit, so their state
        /// survives Previous and Next.
        /// </summary>
        InvoiceGroup FirstStepContent = new InvoiceGroup();
        PrintGroup SecondStepContent = new PrintGroup();
        TaxLoading EndStepContent;
        public ContentControl _StepContent;
        public CardSettingBase cardSetting;
        public int _StepIndex;
        public bool _IsLoading;
        public bool _PreviousVis;
        public bool _NextVis;

        #region
        public ContentControl StepContent
        {
            get { return _StepContent; }
            set
            {
                _StepContent = value;
                this.RaisePropertyChanged("StepContent");
            }
        }
        public int StepIndex
        {
            get { return _StepIndex; }
            set
            {
                _StepIndex = value;
                this.RaisePropertyChanged("StepIndex");
            }
        }
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                this.RaisePropertyChanged("IsLoading");
            }
        }
        public bool PreviousVis
        {
            get { return _PreviousVis; }
            set
            {
                _PreviousVis = value;
                this.RaisePropertyChanged("PreviousVis");
            }
        }
        public bool NextVis
        {
            get { return _NextVis; }
            set
            {
                _NextVis = value;
                this.RaisePropertyChanged("NextVis");
            }
        }
        #endregion

        #region ICommand
        /// <summary>
        /// Each read of the property builds a new RelayCommand that wraps Next.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Next();
                }
                );
            }
        }

        public ICommand PreviousCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    Previous();
                }
                );
            }
        }
        #endregion

        #region 构造方法
        public FlowChartViewModel()
        {
            try
            {
                // Must run before ChoseDeviceVM, which sets StepContent.DataContext and needs
                // StepContent to be assigned already.
                UpdateStepContent();
                ViewModelLocator.InitlizeBaseDevice();
                ChoseDeviceVM();
            }
            catch (Exception ex)
            {
                // Any failure in setup, such as a missing device registration, is only logged, so
                // the view model can exist with cardSetting null.
                logger.Error(ex.Message + "Trace:" + ex.StackTrace);
            }
        }

        private void ChoseDeviceVM()
        {
            // For a name other than HX, BW or UKEY no case matches and cardSetting is left as it
            // was.
            switch (YYDeviceInfo.GetDeviceName().ToUpper())
            {
                case "HX":
                    cardSetting = ServiceLocator.Current.GetInstance<HXSettingCardViewModel>();
                    break;
                case "BW":
                    cardSetting = ServiceLocator.Current.GetInstance<BwServerSettingCardViewModel>();
                    break;
                case "UKEY":
                    cardSetting = ServiceLocator.Current.GetInstance<UkeySettingCardViewModel>();
                    break;
            }
            StepContent.DataContext = cardSetting;
            return;
        }
        #endregion 构造方法

        #region 方法
        void Next()
        {

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

                // Advancing is gated on the step's save result: from step 0 a false
                // DoApplySettings keeps the wizard on step 0 but still clears IsLoading below.
                if (JudgeStep())
                {
                    // From step 1 this raises StepIndex to 2; step 2 never reaches here because
                    // JudgeStep returns false for it.
                    if (StepIndex <= 2)
                    {
                        StepIndex++;
                    }
                    UpdateStepContent();
                }
                IsLoading = false;
            }).ContinueWith(t =>
            {
                // A step that failed is logged and ends the busy indicator too.
                logger.Error("Next:" + t.Exception.InnerException?.Message);
                IsLoading = false;
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }
        void Previous()
        {
            // Clamped at 0; on step 0 the Previous button is hidden anyway.
            if (StepIndex > 0)
            {
                StepIndex--;
            }
            UpdateStepContent();
        }

        //下一步之前进行操作
        private bool JudgeStep()
        {
            switch (StepIndex)
            {
                case 0:
                    // The busy flag is set only for step 0; Next clears it after either outcome.
                    IsLoading = true;
                    return cardSetting.DoApplySettings();

                case 1:
                    // Step 1 saves the invoice setting read back from the same cardSetting object.
                    return cardSetting.SaveInvoiceSettingSync(cardSetting.GetInvoiceSetting());
                default:
                    // Step 2 and any other index block advancing, which makes the loading page the
                    // last step.
                    return false;
            }
        }
        private void UpdateStepContent()
        {
            // Invoke blocks the calling pool thread until the UI thread has applied the change, so
            // Next clears IsLoading only after the new page is set.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                switch (StepIndex)
                {
                    case 0:
                        StepContent = FirstStepContent;
                        PreviousVis = false;
                        NextVis = true;
                        break;
                    case 1:
                        StepContent = SecondStepContent;
                        PreviousVis = true;
                        NextVis = true;
                        break;

                    case 2:
                        // Unlike the first two pages, a new TaxLoading is built on each visit to
                        // step 2.
                        EndStepContent = new TaxLoading();
                        StepContent = EndStepContent;
                        // Both buttons are hidden on the last step: the loading page leads on to
                        // Home by itself.
                        PreviousVis = false;
                        NextVis = false;
                        break;
                }
                // Every page binds to the same device view model, so settings entered on one step
                // are visible to the next.
                StepContent.DataContext = cardSetting;
            }));
        }
    }
    #endregion
}
