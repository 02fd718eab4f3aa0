/*
 * Backs the real-name authentication reminder dialog. On build it reads a saved flag from a config
 * file; when the flag is true it collapses the reminder area and stops there. Otherwise it shows
 * that area when NetHelper.ShowNameAuth allows, and starts a one-second countdown from 3 that
 * reveals the confirm button when it ends. Confirm and close commands record the user's choice in
 * IsConfirm and close the dialog through its DialogResult; the no-remind command saves the check
 * box state to the same file the constructor reads.
 */
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Input;
using peldavik.windows.dzfp.BillingAssistant.Views;
using peldavik.windows.dzfp.BillingAssistant.Exceptions;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;

using peldavik.windows.dzfp.Common.Tools.CodePageConverter;
using System.IO;
using peldavik.windows.dzfp.Net.Rest;

namespace peldavik.windows.dzfp.BillingAssistant.ViewModel
{
    public class NameAuthenticationViewModel : ViewModelBase
    {
        #region 成员变量

        private bool _shouldRemindRealNameAuth;
        /// <summary>
        /// Countdown start value in seconds; disTimer_Tick lowers it once per tick.
        /// </summary>
        private int _TimeSecond = 3;//倒计时数据
        public Visibility _DatePreviousVis = Visibility.Collapsed;
        public Visibility _ConfirmVis = Visibility.Collapsed;

        /// <summary>
        /// Starts true and is rewritten by ConfirmdCommand or CloseCommand, so a caller reads it
        /// after the dialog closes.
        /// </summary>
        public bool IsConfirm = true;//是否进行实名认证 
        public static string filename = "ShouldRemindRealNameAuth.json";//是否提醒，文件名及文件路径                                                        
        #endregion 成员变量


        #region public
        public int TimeSecond
        {
            get { return _TimeSecond; }
            set
            {
                _TimeSecond = value;
                this.RaisePropertyChanged("TimeSecond");
            }
        }
        public System.Windows.Input.ICommand ConfirmdCommand
        {
            get
            {
                // The command parameter must be the dialog Window itself, opened with ShowDialog,
                // so that setting DialogResult closes it.
                return new RelayCommand<object>((sender) => { Window window = sender as Window; IsConfirm = true; window.DialogResult = true; });
            }
        }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return new RelayCommand<object>((sender) => { Window window = sender as Window; IsConfirm = false; window.DialogResult = false; });
            }
        }
        public System.Windows.Input.ICommand NoRemindCommand
        {
            get
            {
                // The literal file name matches the filename field, so the saved value is what the
                // constructor reads back on the next build.
                return new RelayCommand<bool>((noRemind) => { ConfigFileHelper.SaveConfig("ShouldRemindRealNameAuth.json", noRemind); });
            }
        }
        public Visibility DatePreviousVis
        {
            get { return _DatePreviousVis; }
            set
            {
                _DatePreviousVis = value;
                this.RaisePropertyChanged("DatePreviousVis");
            }
        }

        public Visibility ConfirmVis
        {
            get { return _ConfirmVis; }
            set
            {
                _ConfirmVis = value;
                this.RaisePropertyChanged("ConfirmVis");
            }
        }
        //是否进行实名认证
        public bool ShouldRemindRealNameAuth
        {
            get { return _shouldRemindRealNameAuth; }
            set
            {
                _shouldRemindRealNameAuth = value;
                this.RaisePropertyChanged("ShouldRemindRealNameAuth");
            }
        }

        #endregion


        DispatcherTimer disTimer = new DispatcherTimer();
        public NameAuthenticationViewModel()
        {
            //通过判断文件是不是存在，文件是不是已经提交，如果已经提交不再提示实名制信息。
            if (File.Exists(ConfigFileHelper.FileName(ConfigFileHelper.ConfigFolder(), filename)))
            {
                // A saved true means the user chose not to be reminded; the countdown is then
                // never started and ConfirmVis stays collapsed.
                ShouldRemindRealNameAuth = ConfigFileHelper.ReadConfig<bool>(filename);
                if (ShouldRemindRealNameAuth)
                {
                    DatePreviousVis = System.Windows.Visibility.Collapsed;
                    return;
                }
            }
            // Reached when no file exists or the saved flag is false; the countdown runs either
            // way, even when the reminder area stays hidden.
            if (NetHelper.ShowNameAuth())
            {
                DatePreviousVis = System.Windows.Visibility.Visible;
            }
            CountDown();
        }
        /// <summary>
        /// 倒计时
        /// </summary>
        public void CountDown()
        {
            // Adds the handler on each call, so this method should run once per instance.
            disTimer.Tick += disTimer_Tick;
            // TimeSpan ticks are 100 ns, so 10,000,000 ticks is one second.
            disTimer.Interval = new TimeSpan(10 * 1000 * 1000);//定时器时间
            disTimer.Start();

        }

        /// <summary>
        /// Traced from 3: ticks one to three lower it to 2, 1 and 0, and the fourth tick, about
        /// four seconds in, stops the timer and shows the confirm button.
        /// </summary>
        public void disTimer_Tick(object sender, EventArgs e)
        {
            //3秒结束定时器
            if (TimeSecond == 0)
            {
                disTimer.Stop();
                ConfirmVis = System.Windows.Visibility.Visible;
                return;
            }
            TimeSecond--;
        }

    }
}
