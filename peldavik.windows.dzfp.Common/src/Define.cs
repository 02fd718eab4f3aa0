/*
 * Declares the device and mode enums plus NoticeEventClass, a static hub of delegate fields
 * through which parts of the app call one another. One component assigns a handler and another
 * invokes it, so each field stays null until something assigns it. ShouldStopService is a shared
 * flag that starts false.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.Common
{
	public enum equipmentType
	{
		NONE,
		HX,
		UKEY,
		BW
	}

	public enum Mode
	{
		NORMAL,
		OFFLINE_LIMIT,
		INTERVAL_KP
	}

	public static class NoticeEventClass
	{
		public static Action<Dictionary<string, object>> ImReceived;

		public static Action<Dictionary<string, object>> ConsumerReceived;

		public static Action RestartPreviewMonitor;

		public static Action FileCloseStatus;

		public static Action<string> FileInitlizeStatus;

		public static Action RefreshInvoice;

		public static Action<string, string> ShowPopMsg;

		public static Action<string, bool> WarinUpdateMsg;

		public static Action WarningInvoice;

		public static Action<string> StopServices;

		public static Func<bool, InvoiceApply> KPStatusProcess;

		public static Action RestartTokenMonitor;

		public static bool ShouldStopService = false;
	}
}
