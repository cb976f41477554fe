/*
 * Holds a user name, a password and an issue date as plain settable properties.
 */
using System;

namespace LanvorioHelperLibrary
{
    /// <summary>
    /// 登录令牌的内容（XmlSerializer 序列化）：用户名已加密，密码为保存的加密密码
    /// </summary>
    public class LoginInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public DateTime IssueDate { get; set; }
    }
}
