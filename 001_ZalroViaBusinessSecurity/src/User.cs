/*
 * Exposes user management as a configurable provider. User implements ProviderBase and
 * IUserProvider and forwards each call to a UserServer, which builds a new Sql.Users from the
 * stored connection string for every operation. The connection string comes from the constructor
 * argument or from AppProfile's current account set, and Initialize can replace it with the
 * configured ConnectionStringName entry. User also keeps a lazily loaded copy of all users,
 * MyData, with a DataView over it. Edits made there reach the database only when Save sends the
 * pending changes and then accepts them locally.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;

using ZalroVia.Common.DataAccess.Sql;
using ZalroVia.Business.Security.Data;

#endregion

namespace ZalroVia.Business.Security
{
    /// <summary>
    /// Business LAYER
    /// </summary>
    [Serializable]
    public class User : ProviderBase, IUserProvider
    {
        #region Private Memeber Declarations

        /// <summary>
        /// Member variable available to this instance, loaded with its connection string
        /// </summary>
        private DSSecurity.SECUsersDataTable userData;
        /// <summary>
        /// Member variable available to this instances
        /// </summary>
        private DataView _UserDataView;

        #endregion

        #region class servers

        /// <summary>
        /// Created on first use of MyServer and then reused, except that ValidateUser clears it so
        /// every login check builds a fresh one.
        /// </summary>
        private UserServer _MyServer;

        #endregion

        #region Provider
        /// <summary>
        /// The name of the provider instatnce
        /// </summary>
        private String _Name = "ZalroViaUserSqlProvider";
        /// <summary>
        /// UserServer copies this string when it is created, so a later change by Initialize
        /// reaches an existing server only after _MyServer is cleared.
        /// </summary>
        private string ConnString;
        #endregion

        #region Constructors N' Destructors

        /// <summary>
        /// Passing null makes the other constructor fall back to the account-set connection string.
        /// </summary>
        public User()
            : this(null)
        { }

        /// <param name="connString"></param>
        public User(string connString)
        {
            // Only null selects AppProfile.CurrentAccSet; an empty string is kept as given.
            if (connString == null)
                ConnString = ZalroVia.Business.SystemFramework.AppProfile.CurrentAccSet.ConnectionString;
            else
                ConnString = connString;
        }
        #endregion

        #region Public Class Properties

        /// <summary>
        /// Data depending on whether we are a diconnected, non-filtered dataset
        /// </summary>
        public DSSecurity.SECUsersDataTable MyData
        {
            // Loaded from the database on first read and then cached; later reads return the same
            // table, local edits included, and never refresh it.
            get
            {
                // data for userData
                if (userData == null)
                {
                    userData = this.GetUsers();
                }

                return userData;
            }
        }

        /// <summary>
        /// DataView created on the MyData datatable. 
        /// </summary>
        public DataView MyDataView
        {
            get
            {
                if (_UserDataView == null)
                {
                    // Reading MyData here forces the load, so the view always wraps the cached
                    // table.
                    _UserDataView = new DataView(this.MyData);
                    _UserDataView.ListChanged += new ListChangedEventHandler(UserDataView_ListChanged);
                }

                return _UserDataView;
            }
        }

        #endregion

        #region Edit/Add/Delete users

        /// <summary>
        /// 添加新用户信息
        /// </summary>
        /// <param name="usrRow"></param>
        /// <returns>返回True表示操作成功，否则返回False</returns>
        public Boolean Add(DSSecurity.SECUsersRow usrRow)
        {
            // Inserts straight into the database through a new Sql.Users; the cached MyData does
            // not receive the new row.
            return MyServer.Add(usrRow);
        }

        /// <summary>
        /// 删除指定用户信息
        /// </summary>
        /// <param name="username">用户登录名</param>
        /// <returns>返回True表示操作成功，否则返回False</returns>
        public bool Delete(String username, bool deleteAllRelatedData)
        {
            // Deletes by login name in the database only; MyData keeps its copy of the row.
            return MyServer.Delete(username);
        }

        /// <summary>
        /// 应用数据变化，保存后接受这些变化，不再重复提交
        /// </summary>
        /// <returns></returns>
        public void Save()
        {
            // GetChanges returns null when nothing is pending, and Save(null) then does nothing.
            // AcceptChanges runs only after the database save returns. If the save throws, rows
            // stay Added, Modified or Deleted and can be sent again. If it succeeds, deleted rows
            // are dropped and the rest become Unchanged, so they are not resent.
            this.Save(this.MyData.GetChanges(DataRowState.Added | DataRowState.Deleted | DataRowState.Modified)
                    as DSSecurity.SECUsersDataTable);
            this.MyData.AcceptChanges();
        }

        #endregion

        #region Find users

        /// <summary>
        /// UserDataView ListChange Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserDataView_ListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.Reset:
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// The server object we are going to pass calls to
        /// </summary>
        private UserServer MyServer
        {
            get
            {
                // Built once from ConnString on first access and reused by every forwarding
                // method.
                if (_MyServer == null)
                    _MyServer = new UserServer(ConnString);
                return _MyServer;
            }
        }

        /// <summary>
        /// 将更新后的数据应用到数据库
        /// </summary>
        /// <param name="usrTable">包含修改/删除/添加的表</param>
        /// <returns></returns>
        public void Save(DSSecurity.SECUsersDataTable usrTable)
        {
            // Null, as Save() produces when nothing is pending, is ignored; an empty table reaches
            // Sql.Users.Update, which returns before touching the database.
            if (usrTable == null)
                return;

            MyServer.Save(usrTable);
        }

        /// <summary>
        /// 返回角色内的所有用户
        /// </summary>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public DSSecurity.SECUsersDataTable GetUsersInRole(int roleID)
        {
            // Each call runs a new query; the result is separate from MyData.
            return MyServer.GetUsersInRole(roleID);
        }

        /// <summary>
        /// 返回角色内的所有用户
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public DSSecurity.SECUsersDataTable GetUsersInRole(String roleName)
        {
            return MyServer.GetUsersInRole(roleName);
        }

        #endregion

        #region Change/valid password

        /// <summary>
        /// 修改用户密码
        /// </summary>
        /// <param name="username">用户登录名</param>
        /// <param name="newPassword">新密码</param>
        /// <param name="oldPassword">旧密码</param>
        /// <returns>True-修改成功，否则修改失败</returns>
        public Boolean ChangePassword(String username, String oldPassword, String newPassword)
        {
            // Succeeds only when the stored password equals oldPassword and exactly one row is
            // updated.
            return MyServer.ChangePassword(username, oldPassword, newPassword);
        }

        /// <summary>
        /// 根据用户名及登录密码验证用户登录信息
        /// </summary>
        /// <param name="loginName">登录名</param>
        /// <param name="password">用户密码</param>
        /// <returns>返回True表示验证通过，否则返回False</returns>
        public Boolean ValidateUser(String loginName, String password)
        {
            // Uses isSecurity false, so a failure message says whether the name or the password
            // was wrong.
            return this.ValidateUser(loginName, password, false);
        }

        /// <summary>
        /// Never returns false: it returns true on a match and otherwise lets the SecurityException
        /// from UserServer propagate.
        /// </summary>
        public Boolean ValidateUser(String loginName, String password, bool isSecurity)
        {
            // Clearing the server makes MyServer build a new one from the current ConnString for
            // this check.
            _MyServer = null;

            // 执行用户验证
            return this.MyServer.ValidateUser(loginName, password, isSecurity);
        }
        #endregion

        #region Get user(s) information

        /// <summary>
        /// 返回登录名信息
        /// </summary>
        /// <returns>用户登陆名列表</returns>
        public DSSecurity.SECUsersDataTable GetUsers()
        {
            // Queries the whole SECUsers table on every call; MyData keeps only the first such
            // result.
            return MyServer.GetData();
        }

        /// <summary>
        /// 返回登录名信息
        /// </summary>
        /// <param name="username">用户登录名</param>
        /// <returns>用户信息</returns>
        public DSSecurity.SECUsersRow GetUser(String username)
        {
            // Returns null when no user has that login name.
            return MyServer.GetUser(username);
        }
        #endregion

        #region ProviderBase 成员

        public override string Description
        {
            get
            {
                return ("提供用户列表的支持");
            }
        }

        public override string Name
        {
            get
            {
                return _Name;
            }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // The name given by the provider framework replaces the default _Name.
            this._Name = name;

            // Without a ConnectionStringName key, the constructor's connection string stays. A
            // name missing from the connectionStrings section makes the indexer return null, and
            // the next line throws NullReferenceException.
            string connStringName = config["ConnectionStringName"];
            if (connStringName != null)
            {
                ConnString = ConfigurationManager.ConnectionStrings[connStringName].ConnectionString;
            }
        }

        #endregion

        #region IUserProvider 成员

        /// <summary>
        /// The working explicit interface members forward to the public methods, so both entry
        /// points behave alike.
        /// </summary>
        bool IUserProvider.ValidateUser(string username, string password, bool isSecurity)
        {
            return ValidateUser(username, password, isSecurity);
        }

        bool IUserProvider.ValidateUser(string username, string password)
        {
            return ValidateUser(username, password);
        }

        bool IUserProvider.ValidateUser(string username, string password, bool isSecurity, Guid EnterpriseId)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        bool IUserProvider.ValidateUser(string username, string password, Guid EnterpriseId)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        DSSecurity.SECUsersDataTable IUserProvider.GetUsers()
        {
            return GetUsers();
        }

        DSSecurity.SECUsersDataTable IUserProvider.GetUsers(Guid EnterpriseId)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        DSSecurity.SECUsersRow IUserProvider.GetUser(string username)
        {
            return GetUser(username);
        }


        #endregion
    }

    /// <summary>
    /// 用户管理服务器
    /// </summary>
    class UserServer : System.MarshalByRefObject
    {
        /// <summary>
        /// 本对象在业务服务端注册的URI
        /// </summary>
        internal const String URI = "UserServer";

        #region Private Fields
        /// <summary>
        /// Fixed at construction. Every method creates its own Sql.Users with it, so no data or
        /// connection is kept between calls.
        /// </summary>
        private String ConnStr;
        #endregion

        /// <summary>
        /// Internal, so only code in this assembly creates it, as User.MyServer does.
        /// </summary>
        internal UserServer(String connStr)
        {
            ConnStr = connStr;
        }

        /// <summary>
        /// 根据用户名及登录密码验证用户登录信息
        /// </summary>
        /// <param name="loginName">登录名</param>
        /// <param name="password">用户密码</param>
        /// <returns>返回True表示验证通过，否则返回False</returns>
        public Boolean ValidateUser(String loginName, String password, Boolean isSecurity)
        {
            #region 判断是否合法
            // A new Sql.Users, and with it a new SqlConnection, is made for each check.
            Sql.Users usrSql = new ZalroVia.Business.Security.Sql.Users(ConnStr);
            SecurityException myException = null;

            // Looks up by login name; when several users share the name, only the first row filled
            // is compared.
            DSSecurity.SECUsersRow user = usrSql.GetUserByCode(loginName);
            if (user != null)
            {
                // String equality here is ordinal and case-sensitive, so 'Secret' and 'secret' do
                // not match.
                if (user.Password == password)
                    return true;

                myException = new SecurityException("您输入的密码不正确！");
            }
            else
            {
                myException = new SecurityException(String.Format("登录名“{0}”不存在！", loginName));
            }

            // With isSecurity true, the specific message is replaced, so an unknown name and a
            // wrong password raise the same text.
            if (isSecurity)
                myException = new SecurityException("您输入的用户名或密码错误！");

            // Reached on every failure, so callers must catch SecurityException rather than test
            // for false.
            throw myException;
            #endregion
        }

        public DSSecurity.SECUsersDataTable GetData()
        {
            // Loads every user; User.GetUsers and, through it, MyData get their rows here.
            Sql.Users usrSql = new ZalroVia.Business.Security.Sql.Users(ConnStr);

            return usrSql.GetAllUsers();
        }

        /// <summary>
        /// 返回角色内的所有用户
        /// </summary>
        /// <param name="roleID"></param>
        /// <returns></returns>
        public DSSecurity.SECUsersDataTable GetUsersInRole(int roleID)
        {
            Sql.Users usrSql = new ZalroVia.Business.Security.Sql.Users(ConnStr);
            return usrSql.GetUsersInRole(roleID);
        }

        /// <summary>
        /// 返回角色内的所有用户
        /// </summary>
        /// <param name="roleName"></param>
        /// <returns></returns>
        public DSSecurity.SECUsersDataTable GetUsersInRole(String roleName)
        {
            Sql.Users usrSql = new ZalroVia.Business.Security.Sql.Users(ConnStr);
            return usrSql.GetUsersInRole(roleName);
        }

        public DSSecurity.SECUsersRow GetUser(String username)
        {
            Sql.Users usrSql = new ZalroVia.Business.Security.Sql.Users(ConnStr);

            return usrSql.GetUserByCode(username);
        }

        /// <summary>
        /// 删除指定的用户信息
        /// </summary>
        /// <param name="userId">用户ID标识</param>
        /// <returns></returns>
        public Boolean Delete(Guid userId)
        {
            // Returns Sql.Users' result: false only for an empty id, otherwise true once the
            // delete runs.
            return (new Sql.Users(ConnStr)).Delete(userId);
        }

        /// <summary>
        /// 删除指定的用户信息
        /// </summary>
        /// <param name="username">用户登录名</param>
        /// <returns></returns>
        public Boolean Delete(String username)
        {
            // False only for a null or empty name, otherwise true once the delete runs.
            return (new Sql.Users(ConnStr)).Delete(username);
        }

        /// <summary>
        /// 更新用户信息，包括修改、添加，删除操作
        /// </summary>
        /// <param name="usrTable"></param>
        public void Save(DSSecurity.SECUsersDataTable usrTable)
        {
            (new Sql.Users(ConnStr)).Update(usrTable);
        }

        /// <summary>
        /// 添加新用户信息
        /// </summary>
        /// <param name="usrRow"></param>
        /// <returns>返回True表示操作成功，否则返回False</returns>
        public Boolean Add(DSSecurity.SECUsersRow usrRow)
        {
            // True only when Sql.Users inserted exactly one row.
            return (new Sql.Users(ConnStr)).Insert(usrRow);
        }

        /// <summary>
        /// 变更用户登录密码
        /// </summary>
        /// <param name="username">用户登陆名</param>
        /// <param name="oldPassword">旧密码</param>
        /// <param name="newPassword">新密码</param>
        /// <returns></returns>
        public Boolean ChangePassword(String username, String oldPassword, String newPassword)
        {
            // Passes the result straight through: true only when exactly one row matched the name
            // and old password.
            return (new Sql.Users(ConnStr)).ChangePassword(username, oldPassword, newPassword);
        }
    }// module class UserServer
}
