/*
 * Reads and writes one settings row per user name and answers which entry points a user's roles
 * grant. Most methods work through the shared context _ctx, which a constructor either creates or
 * receives, and Dispose disposes it. DeleteUserSetting and DeleteUserTaskNote instead open their
 * own short-lived context from ConnectionString, so they depend on which constructor was used: the
 * string constructor stores the given string, the context constructor stores "" and the
 * parameterless one stores null. The save methods upsert on userName, updating one field of an
 * existing row or adding the passed entity. Entry-point checks resolve the user through ASP.NET
 * Identity on _ctx, then query RoleEntryPoints for each of the user's role names.
 */
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace GARDANIX.Web.Models.Business
{
    public class UserSettingManager : IDisposable
    {
        /// <summary>
        /// Stays null after the parameterless constructor, because this class assigns it only in
        /// its constructors.
        /// </summary>
        protected GardanixContext _ctx;

        public UserSettingManager()
        {
            ConnectionString = null;
            _ctx = null;
        }

        /// <summary>
        /// Creates and owns a context for this string, and keeps the string for the two Delete
        /// methods that open contexts of their own.
        /// </summary>
        public UserSettingManager(String conn)
        {
            ConnectionString = conn;
            _ctx = new GardanixContext(conn);
        }

        /// <summary>
        /// Uses the caller's context, which Dispose will still dispose; ConnectionString becomes
        /// "", and that is what the two Delete methods pass to new GardanixContext.
        /// </summary>
        public UserSettingManager(GardanixContext ctx)
        {
            ConnectionString = "";
            _ctx = ctx;
        }

        public String ConnectionString { get; private set; }

        /// <summary>
        /// Materialises every row; the catch only rethrows, so the original stack trace is kept.
        /// </summary>
        public List<GARDANIX.Web.Entities.UserSetting> GetAllUserSetting()
        {

            try
            {
                return _ctx.UserSettings.ToList();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Upsert keyed on userName: an existing row gets only settingData copied over and keeps
        /// its taskNoteData, while a missing row causes the passed entity itself to be added and
        /// tracked by _ctx. Returns true only when SaveChangesAsync reports at least one written
        /// row.
        /// </summary>
        public async Task<bool> SaveUserSetting(UserSetting setting)
        {
            try
            {
                // A null settingData is stored as "" on both the update and the insert paths.
                if (setting.settingData == null)
                    setting.settingData = "";

                // FirstOrDefault means that if several rows share a user name, only the first one
                // found is updated.
                var tmpSetting = _ctx.UserSettings.FirstOrDefault(x => x.userName == setting.userName);
                if (tmpSetting != null)
                {
                    tmpSetting.settingData = setting.settingData;
                }
                else
                {
                    _ctx.UserSettings.Add(setting);
                }
                var result = await _ctx.SaveChangesAsync();
                return result > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Same upsert as SaveUserSetting, but an existing row gets only taskNoteData; the null
        /// guard below covers settingData, and taskNoteData is copied exactly as given.
        /// </summary>
        public async Task<bool> SaveUserTaskNote(UserSetting setting)
        {
            try
            {
                if (setting.settingData == null)
                    setting.settingData = "";

                var tmpSetting = _ctx.UserSettings.FirstOrDefault(x => x.userName == setting.userName);
                if (tmpSetting != null)
                {
                    tmpSetting.taskNoteData = setting.taskNoteData;
                }
                else
                {
                    _ctx.UserSettings.Add(setting);
                }
                var result = await _ctx.SaveChangesAsync();
                return result > 0;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Blanks settingData to an empty string and keeps the row and its taskNoteData. It works
        /// in a separate context, so an entity already loaded by _ctx keeps its old value. Returns
        /// false when no row matches or nothing was written.
        /// </summary>
        public async Task<bool> DeleteUserSetting(UserSetting setting)
        {
            try
            {
                using (GardanixContext context = new GardanixContext(ConnectionString))
                {
                    bool retVal = false;
                    var tmpSetting = context.UserSettings.FirstOrDefault(x => x.userName == setting.userName);
                    if (tmpSetting != null)
                    {
                        tmpSetting.settingData = string.Empty;
                        var result = await context.SaveChangesAsync();
                        retVal = result > 0;
                    }
                    return retVal;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Counterpart of DeleteUserSetting for taskNoteData, with the same separate-context
        /// behaviour and return rule.
        /// </summary>
        public async Task<bool> DeleteUserTaskNote(UserSetting setting)
        {
            try
            {
                using (GardanixContext context = new GardanixContext(ConnectionString))
                {
                    bool retVal = false;
                    var tmpSetting = context.UserSettings.FirstOrDefault(x => x.userName == setting.userName);
                    if (tmpSetting != null)
                    {
                        tmpSetting.taskNoteData = string.Empty;
                        var result = await context.SaveChangesAsync();
                        retVal = result > 0;
                    }
                    return retVal;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Never returns null: a missing row yields a new, unsaved UserSetting with an empty
        /// settingData, which SaveUserSetting would then insert.
        /// </summary>
        public UserSetting GetUserSetting(String userName)
        {
            UserSetting retVal = null;
            try
            {
                retVal = _ctx.UserSettings.FirstOrDefault(x => x.userName == userName);
                if (retVal == null)
                {
                    retVal = new UserSetting()
                    {
                        userName = userName,
                        settingData = ""
                    };
                }
            }
            catch (Exception)
            {
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Unlike the two Delete methods above, removes the whole row through _ctx; returns false
        /// when no row matches.
        /// </summary>
        public async Task<bool> DeleteUserData(UserSetting setting)
        {
            try
            {
                bool retVal = false;
                var tmpSetting = _ctx.UserSettings.FirstOrDefault(x => x.userName == setting.userName);
                if (tmpSetting != null)
                {
                    _ctx.UserSettings.Remove(tmpSetting);
                    var result = await _ctx.SaveChangesAsync();
                    retVal = result > 0;
                }
                return retVal;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same lookup as GetUserSetting, but the unsaved default fills taskNoteData instead of
        /// settingData.
        /// </summary>
        public UserSetting GetUserTaskNote(String userName)
        {
            UserSetting retVal = null;
            try
            {
                retVal = _ctx.UserSettings.FirstOrDefault(x => x.userName == userName);
                if (retVal == null)
                {
                    retVal = new UserSetting()
                    {
                        userName = userName,
                        taskNoteData = ""
                    };
                }
            }
            catch (Exception)
            {
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Disposes _ctx even when it was supplied by the caller through the context constructor.
        /// </summary>
        public void Dispose()
        {
            if (_ctx != null)
                _ctx.Dispose();
        }

        /// <summary>
        /// Unions the entry points of every role the named user holds, keeping duplicates: if roles
        /// A and B both map to "X", the result is ["X","X"]. An unknown user gives an empty list.
        /// </summary>
        public List<string> GetEntryPointList(String userName)
        {
            List<string> entryPoints = new List<string>();
            try
            {
                // The Identity store is built on _ctx, so the user and role lookups and the
                // RoleEntryPoints queries all use the same context.
                using (var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(_ctx)))
                {
                    var user = userManager.FindByName(userName);
                    if (user != null)
                        foreach (var roleString in userManager.GetRoles(user.Id))
                        {
                            entryPoints.AddRange(_ctx.RoleEntryPoints
                                .Where(r => r.RoleName == roleString)
                                .Select(r => r.EntryPointName)
                                .ToList());
                        }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return entryPoints;
        }

        /// <summary>
        /// Checks the user of the current HTTP request, so it needs HttpContext.Current, which is
        /// only set while a request is being handled.
        /// </summary>
        public bool CheckEntryPoint(string entryPoint)
        {
            var hasEntryPoint = false;
            try
            {
                using (var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(_ctx)))
                {
                    var user = userManager.FindByName(HttpContext.Current.User.Identity.Name);
                    if (user != null)
                        foreach (var roleString in userManager.GetRoles(user.Id))
                        {
                            // Once a role has matched, the || short-circuit skips the database
                            // query, but the loop still walks the remaining roles.
                            hasEntryPoint = hasEntryPoint || _ctx.RoleEntryPoints
                                .Any(r => r.RoleName == roleString && r.EntryPointName == entryPoint);
                        }
                }
            }
            catch (Exception)
            {
                throw;
            }

            return hasEntryPoint;
        }

        /// <summary>
        /// Checks one role name directly, with no Identity lookup and no user involved.
        /// </summary>
        public bool CheckEntryPoint(string roleString, string entryPoint)
        {
            var hasEntryPoint = _ctx.RoleEntryPoints
                                    .Any(r => r.RoleName == roleString && r.EntryPointName == entryPoint);

            return hasEntryPoint;
        }


        /// <summary>
        /// Reverse lookup listing every role that grants the entry point; duplicate role names are
        /// kept.
        /// </summary>
        public List<string> GetRoleListWithEntryPoint(string entryPoint)
        {
            List<string> RoleList = new List<string>();

            RoleList = _ctx.RoleEntryPoints
                        .Where(e => e.EntryPointName == entryPoint)
                        .Select(r => r.RoleName).ToList();

            return RoleList;
        }
    }
}
