using System;
using System.Text;
using System.Web.SessionState;

namespace TelreNo
{
    /// <summary>
    /// ASP.NET的SDK WebApplication对象
    /// </summary>
	public class AspNetGlobal : System.Web.HttpApplication, IRequiresSessionState
    {
		/// <summary>
		/// 构造
		/// </summary>
		public AspNetGlobal()
		{
			InitializeComponent();
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		/// <summary>
		/// 应用程序初始化
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void Application_Start(Object sender, EventArgs e)
		{
			
		}

		/// <summary>
		/// 会话初始化
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void Session_Start(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// 请求开始
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void Application_BeginRequest(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// 请求完成
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void Application_EndRequest(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// 请求进行验证
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void Application_AuthenticateRequest(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// 发生错误
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void Application_Error(object sender, EventArgs e)
		{
            // The innermost exception is used so the first log line shows the root cause rather
            // than a wrapper such as HttpUnhandledException. This assumes GetLastError is not
            // null.
            Exception ex = Server.GetLastError();
            while (ex.InnerException != null)
                ex = ex.InnerException;

            // Log layout: message, path, [QUERY] lines, [FORM] lines, then the full text of the
            // innermost exception.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(ex.Message);
            sb.AppendLine(Request.Path);

            if (System.Web.HttpContext.Current.Request.QueryString != null
                && System.Web.HttpContext.Current.Request.QueryString.Count>0)
            {
                sb.AppendLine("[QUERY]");
                foreach (string key in System.Web.HttpContext.Current.Request.QueryString.Keys)
                {
                    // Entries with a null key, such as a bare "?flag", and entries with empty
                    // values are left out of the log.
                    if (string.IsNullOrEmpty(key))
                        continue;
                    string val=System.Web.HttpContext.Current.Request.QueryString[key];
                    if (string.IsNullOrEmpty(val))
                        continue;
                    // Masks values whose key contains "pass" or "pwd" in any case, such as
                    // UserPassword or newPwd. All other values are logged as sent.
                    if (isSecretKey(key))
                        val = "******";
                    sb.AppendLine(string.Format("{0}={1}",key,val));
                }
            }

            if (System.Web.HttpContext.Current.Request.Form != null
                && System.Web.HttpContext.Current.Request.Form.Count > 0)
            {
                sb.AppendLine("[FORM]");
                foreach (string key in System.Web.HttpContext.Current.Request.Form.Keys)
                {
                    if (string.IsNullOrEmpty(key))
                        continue;
                    string val = System.Web.HttpContext.Current.Request.Form[key];
                    if (string.IsNullOrEmpty(val))
                        continue;
                    if (isSecretKey(key))
                        val = "******";
                    sb.AppendLine(string.Format("{0}={1}", key, val));
                }
            }

            sb.AppendLine(ex.ToString());

            // With WarnDomain set, this whole text, including query and form values, is also
            // posted to the alert service. Server.ClearError is not called, so normal ASP.NET
            // error handling continues.
            Logger.Error(sb.ToString());
		}

		/// <summary>
		/// Case-insensitive substring match on the key name.
		/// </summary>
		private static bool isSecretKey(string key)
		{
			return key.IndexOf("pass", StringComparison.OrdinalIgnoreCase) >= 0
				|| key.IndexOf("pwd", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// 会话终止
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void Session_End(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// 应用程序终止
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void Application_End(object sender, EventArgs e)
		{

		}
	}
}
