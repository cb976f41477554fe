/*
 * Bundles the outcome of a login for event handlers: the WCF client, the signed-in user's profile
 * and an error message, all set together by the constructor. Every property keeps a public setter,
 * so a handler can replace a value after the object is created.
 */
using System;
using ZalneNix.ServiceReferenceMv;
using LanvorioHelperLibrary;
using System.Windows;

namespace ZalneNix
{
    public class LoginEventArgs:EventArgs
    {
        /// <summary>
        /// WCF通道
        /// </summary>
        public MyWcfClient MyWcfClient { get; set; }
        /// <summary>
        /// 登录用户信息
        /// </summary>
        public UserProfile MyUserProFile { get; set; }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="myWcfClient">WCF通道</param>
        /// <param name="myUserProFile">登录用户信息</param>
        /// <param name="errorMessage">错误消息</param>
        public LoginEventArgs(MyWcfClient myWcfClient, UserProfile myUserProFile, string errorMessage)
        {
            this.MyWcfClient = myWcfClient;
            this.MyUserProFile = myUserProFile;
            this.ErrorMessage = errorMessage;
        }
    }
}
