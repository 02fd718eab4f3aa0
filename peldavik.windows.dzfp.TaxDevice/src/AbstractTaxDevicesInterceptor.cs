using System;

namespace peldavik.windows.dzfp.TaxDevice
{
	public class TaxdeviceInterceptor : Castle.DynamicProxy.IInterceptor

	{
		public void Intercept(Castle.DynamicProxy.IInvocation invocation)
		{
			//插入初始化拦截
			var taxdevice = invocation.InvocationTarget as AbstractTaxDevice;
			//首先判断是否标注了特定特性  
			if (invocation.MethodInvocationTarget.IsDefined(typeof(AbstractAttributeBase), true)) {
				//获取定义好的特性.并执行特性
				foreach (var attr in invocation.MethodInvocationTarget.GetCustomAttributes(typeof(AbstractAttributeBase), true)) {
					var attrObj = attr as AbstractAttributeBase;
					// A true result from any attribute stops the call before the target method
					// runs. CheckSetting returns !IsInited(), so the call is blocked until
					// InitSetting has run.
					if (attrObj.Execute(taxdevice)) {
						throw new Exception("未初始化setting！");
					}
				}
			}

			// With no target object the call is dropped, leaving the return value at its default.
			if (invocation.InvocationTarget != null) {
				invocation.Proceed(); //如果调用对象不为空，即已经实例化完成，则执行当前的方法
			}
		}
	}

	public abstract class AbstractAttributeBase : Attribute
	{
		/// <returns>如果返回为true,则终止业务逻辑</returns>
		public abstract bool Execute(AbstractTaxDevice taxdevice);
	}



	/// <summary>
	/// 执行标注.
	/// </summary>
	public class CheckSettingAttribute : AbstractAttributeBase
	{

		public override bool Execute(AbstractTaxDevice taxdevice)
		{
			// True for a device not yet initialized; the interceptor treats true as the signal
			// to abort the call.
			return !taxdevice.IsInited();
		}
	}
}
