/*
 * Provides the shared base for the web API controllers: role-level constants, shared static
 * managers, and a per-request result pattern in which an action sets returnObject, returnMessage
 * or responseObject and then calls CreateActionResult to turn them into an HTTP result.
 * AccessPermissionAttribute runs before actions. It grants the SuperAdmin role outright, otherwise
 * matches the user's roles against those stored for the caller's entry point, and then checks the
 * dongle mode. PrepareBeforeCallWebApi runs, in order, a refresh-token expiry check, a dongle
 * check, a server-busy check and a database check, and stops at the first failure, leaving the
 * error in responseObject. The CreateError overloads serialize an errorCode/errorMessage JSON
 * string.
 */
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Entities;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Security;
using System.Net.NetworkInformation;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using GARDANIX.Web.Models.Business;
using Microsoft.Owin;
using GARDANIX.Web.Models.Logs;
using GARDANIX.Web.Models.Admin;
using GARDANIXFileIO.Log;
using LogManager = GARDANIXFileIO.Log.LogFile;
using GARDANIXFileIO.CheckMemory;
using GARDANIX.Web.Models;
using GARDANIX.Web.Models.Security;
using GARDANIX.Web.DataLayer.Context;
using GARDANIX.Web.DataLayer.UserConnection;
using GARDANIXFileIO;
using System.Management;
using GARDANIX.Web.Utility;
using GARDANIX.Web.DataLayer.Repository;
using GARDANIX.Web.Models.Business.SearchFilter;
using GARDANIXDataStructure;
using Newtonsoft.Json.Linq;
using GARDANIXUtility;

using ProfileLogManager = GARDANIX.Web.Models.Logs.LogManager;
using GARDANIX.Web.Models.Setting;
using GARDANIX.Web.Models.ProfileGraph;
using GARDANIX.Web.Models.VTCalculation;
using GARDANIX.Web.Models.Logs.Datastruct;
using GARDANIX.Web.Models.Business.DB;
using GARDANIX.Web.Models.Utilities;
using GARDANIX.Web.Models.Setup;
using GARDANIX.Web.Models.MigrateFile;

using GardanixDBContext = GARDANIX.Web.DataLayer.GardanixContext;
using GARDANIX.Web.Entities.Log;
using GARDANIXDataBusiness.BusinessLogic;
using System.Net.Http.Headers;
using System.Net.Mime;
using GARDANIXErrorManager;
using GARDANIX.Web.Entities.GardanixDataEntities;
using SqlConnectionConfigHelper;
using GardanixDatabaseModelSQLServer;
using GARDANIXDatabaseModels.Exceptions;
using System.ServiceProcess;

namespace GARDANIX.Web.Controllers.Taltatia
{
	public class BaseApiController : BaseController
	{

		/// <summary>
		/// Role levels double as indexes into ROLE_TEXT_LIST and ROLE_TYPE_LIST, so ADMIN_LV (2)
		/// picks "Admin" and SUPERADMIN_LV (3) picks "SuperAdmin"; the array order must match these
		/// constants.
		/// </summary>
		public const int READONLY_USER_LV = 0;
		public const int USER_LV = 1;
		public const int ADMIN_LV = 2;
		public const int SUPERADMIN_LV = 3;
		public const string AUTOUPLOADER_SUPPORT_VERSION = "1.1.0.1";
		public const string WEB_API_TRACE_LOG = @"/Log/webapi.log";
		public const string MIGRATE_TIME_LOG = @"/Log/migrateTime.log";
		public const string SOLDER_PASTE_PATH = @"~/App_Data/DataFile/Solder Paste Specs for GARDANIX 2000.txt";

		/// <summary>
		/// Kept parallel to ROLE_TEXT_LIST by position, so both arrays must keep the same length
		/// and order.
		/// </summary>
		public static readonly int[] ROLE_TYPE_LIST = { 1, 0, 100, 101 };
		public static readonly String[] ROLE_TEXT_LIST = { "ReadOnlyUser", "User", "Admin", "SuperAdmin" };


		protected const string DEFAULT_ERROR_TEXT = "Unknown Error";
		protected const string OK_TEXT = "Ok";
		protected const string FAIL_TEXT = "Fail";

		public static DateTime ServerStartTime;

		/// <summary>
		/// Passed into error-code generation by the exception-based CreateError overloads and reset
		/// to an empty string by three of the four overloads after use, so a prefix set by an
		/// action applies to one error only.
		/// </summary>
		protected string prefixLog;

		protected static GARDANIXErrorManager.KICHUBError gardanixErrorManager = KICHUBUtility.GARDANIXErrorManager;
		protected static GARDANIXFileIO.Config.GARDANIX2000ReadOnlyIni gardanix2000ReadOnlyIni = new GARDANIXFileIO.Config.GARDANIX2000ReadOnlyIni(GARDANIXFileIO.Config.GARDANIX2000ReadOnlyIni.GARDANIX2000ReadOnlyDefaultPath());
		public static SearchFilterManager searchFilterManager = new SearchFilterManager(GardanixDBContext.GetLoginDBConnectionString());
		public static MigrationData.Migration.MigrateManager migrateManager = new MigrationData.Migration.MigrateManager();

		protected static bool IS_GET_LOG = true;


		protected static readonly List<Web.Models.Business.OvenComputer> OvenComputerList = MyStatic.OvenComputerList;
		public static readonly DongleModel GardanixDongleModel = MyStatic.GardanixDongleModel;

		/// <summary>
		/// Process-wide flag shared by every request; while it is true, PrepareBeforeCallWebApi
		/// refuses calls that ask for the busy check with a 503.
		/// </summary>
		public static bool IsServerBusying = false;

		/// <summary>
		/// When true, PrepareBeforeCallWebApi also requires the database check to pass before a
		/// request may proceed.
		/// </summary>
		protected bool isNeedKICHUBDatabase = true;

		/// <summary>
		/// These three hold an action's outcome until CreateActionResult reads them; they belong to
		/// the controller instance, not to the shared statics.
		/// </summary>
		protected object returnObject { get; set; }
		protected string returnMessage { get; set; }
		protected IHttpActionResult responseObject { get; set; }

		/// <summary>
		/// Precedence: a prepared responseObject wins, then a non-null returnObject gives 200 OK,
		/// and otherwise returnMessage, which may be null, goes out as 400 Bad Request; an action
		/// that sets nothing therefore returns 400.
		/// </summary>
		protected IHttpActionResult CreateActionResult()
		{
			if (responseObject != null)
			{
				return responseObject;
			}
			else
			{
				if (returnObject != null)
				{
					return this.Ok(returnObject);
				}
				else
				{
					return this.BadRequest(returnMessage);
				}
			}
		}

		/// <summary>
		/// Wraps the message as plain string content with the given status; PrepareBeforeCallWebApi
		/// uses this for its 401 and 503 replies.
		/// </summary>
		protected IHttpActionResult CreateResponseObject(HttpStatusCode httpCode, string message)
		{
			return this.ResponseMessage(
				new HttpResponseMessage(httpCode)
				{
					Content = new StringContent(message)
				});
		}


		/// <summary>
		/// Authorization filter keyed by callerName (also settable as functionID), the entry-point
		/// name whose allowed roles are read from user settings and whose dongle mode is checked.
		/// </summary>
		protected class AccessPermissionAttribute : AuthorizeAttribute
		{
			private string callerName;

			public AccessPermissionAttribute(string callerName)
			{
				this.callerName = callerName;
			}

			public AccessPermissionAttribute() { }

			public string functionID { get { return callerName; } set { callerName = value; } }

			public override void OnAuthorization(HttpActionContext actionContext)
			{
				// The base check rejects unauthenticated users by setting Response, so the
				// permission checks run only when it left Response null.
				base.OnAuthorization(actionContext);

				if (actionContext.Response == null)
				{
					CheckPermission(actionContext);
				}
			}

			private void CheckPermission(HttpActionContext actionContext)
			{
				// sw1 times the whole check, sw2 the role lookup and sw3 the dongle check; they
				// are created only when performance logging is on, which is why every later use is
				// guarded by the same flag.
				Stopwatch sw1 = null, sw2 = null, sw3 = null;
				bool performanceLog = PerformanceLog.IsWriteLog;
				if (performanceLog)
				{
					sw1 = Stopwatch.StartNew();
					sw2 = Stopwatch.StartNew();
				}

				bool isPermission = false;
				try
				{
					GardanixDBContext gardanixDbContext = new GardanixDBContext(GardanixDBContext.GetLoginDBConnectionString());
					// The assignment inside the condition means a SuperAdmin gets isPermission
					// true and skips the database role lookup entirely.
					if (!(isPermission = HttpContext.Current.User.IsInRole(ROLE_TEXT_LIST[SUPERADMIN_LV])))
					{
						using (UserSettingManager userSettingManager = new UserSettingManager(gardanixDbContext))
						{
							List<string> roleList = userSettingManager.GetRoleListWithEntryPoint(callerName);

							// Stops at the first listed role the user holds; an empty role list
							// leaves permission false.
							for (int i = 0; !isPermission && i < roleList.Count; i++)
							{
								isPermission = HttpContext.Current.User.IsInRole(roleList[i]);
							}
						}
					}
				}
				catch
				{
					// Any failure during the lookup, such as a database error, counts as no
					// permission and ends in a 403.
					isPermission = false;
				}

				if (performanceLog)
				{
					sw2.Stop();
					sw3 = Stopwatch.StartNew();
				}

				if (!isPermission)
				{
					// A missing role gives 403 and takes priority. The dongle mode is checked only
					// for users who passed the role check, and failure there gives 401 with a
					// license error JSON.
					actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Forbidden
						, "User has no permission to do this action.");
				}
				else if (!GardanixDongleModel.CheckDongleValidMode(callerName))
				{
					// A separate controller instance is created here only to reach the instance
					// CreateError overload from inside this nested class.
					string error = new BaseApiController().CreateError(GARDANIXErrorManager.LicenseError.VALID_MODE);
					actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, error);

				}

				if (performanceLog)
				{
					sw3.Stop();
					sw1.Stop();

					GARDANIXUtility.LogManager.WritePerformanceLog(
						string.Format("PermissionAPI: {0}\r\nTotal:{1} Role:{2} Dongle:{3}"
						, callerName, sw1.ElapsedMilliseconds, sw2.ElapsedMilliseconds, sw3.ElapsedMilliseconds));
				}

			}

			//Don't delete function
			protected bool IsAuthorizedOld(HttpActionContext actionContext)
			{
				bool isPermission = false;
				try
				{
					GardanixDBContext gardanixDbContext = new GardanixDBContext(GardanixDBContext.GetLoginDBConnectionString());
					bool isSuperAdmin = false;
					using (var userManager = new UserManager<ApplicationUser>(new UserStore<ApplicationUser>(gardanixDbContext)))
					{
						ApplicationUser user = userManager.FindByName(HttpContext.Current.User.Identity.Name);
						if (user != null && userManager.GetRoles(user.Id).Contains(ROLE_TEXT_LIST[SUPERADMIN_LV]))
						{
							isSuperAdmin = true;
							isPermission = true;
						}
					}

					if (!isSuperAdmin)
					{
						using (UserSettingManager userSettingManager = new UserSettingManager(gardanixDbContext))
						{
						}
					}

				}
				catch
				{
					isPermission = false;
				}
				return isPermission;
			}
		}
		private class FunctionRoleMapping
		{
			public String FunctionName { get; set; }
			public String[] RoleNameList { get; set; }
		}

		/// <summary>
		/// Returns true when the request may proceed; on false, responseObject already holds the
		/// error, so the caller can return CreateActionResult() directly. The parameter only
		/// decides whether the shared IsServerBusying flag is consulted.
		/// </summary>
		protected bool PrepareBeforeCallWebApi(bool isServerBusying = true)
		{
			bool isValid = false;
			string responseContent = "";
			int dongleState;

			if (User.Identity.IsAuthenticated)
			{
				using (GardanixRepository repo = new GardanixRepository())
				{
					// Loads all refresh tokens and filters them in memory by user name, and only
					// the latest-expiring one matters. If it has expired, the request gets 401
					// AUT001 before any dongle check; a user with no tokens passes this step.
					List<RefreshToken> findRefreshTokens = repo.GetAllRefreshTokens()
						.Where(r => r.Subject == User.Identity.Name).ToList();
					if (findRefreshTokens.Count > 0)
					{
						RefreshToken refreshToken = findRefreshTokens.OrderByDescending(r => r.ExpiresUtc).FirstOrDefault();

						if (DateTime.UtcNow > refreshToken.ExpiresUtc)
						{
							responseContent = CreateError("AUT001");
							responseObject = CreateResponseObject(HttpStatusCode.Unauthorized, responseContent);
							isValid = false;
							return isValid;
						}
					}
				}
			}

			// dongleState 0 allows the call, while 1 and 2 map to the no-dongle and max-user
			// errors. Any other non-zero value is still refused with 401, but with an empty body.
			dongleState = GardanixDongleModel.CheckDongleFullOption(User.Identity.Name, User.Identity.IsAuthenticated);
			if (dongleState == 0)
			{
				isValid = true;
			}
			else
			{
				if (dongleState == 1)
				{
					responseContent = CreateError(GARDANIXErrorManager.ServerError.NO_DONGLE);
				}
				else if (dongleState == 2)
				{
					responseContent = CreateError(GARDANIXErrorManager.LicenseError.REACH_MAX_USER);
				}
				responseObject = CreateResponseObject(HttpStatusCode.Unauthorized, responseContent);
				isValid = false;
			}

			// The & on two bools gives the same result as && here; this step runs only when the
			// dongle check passed and the caller asked for the busy check.
			if (isValid & isServerBusying)
			{
				if (IsServerBusying)
				{
					responseContent = CreateError(GARDANIXErrorManager.ServerError.SERVER_BUSY);
					responseObject = CreateResponseObject(HttpStatusCode.ServiceUnavailable, responseContent);
					isValid = false;
				}
				else
				{
					isValid = true;
				}
			}

			if (isValid && isNeedKICHUBDatabase)
			{
				// Let's check that user can query/insert KICHUB database.
				using (DatabaseUtilityModel databaseUtilityModel = new DatabaseUtilityModel())
				{
					// If the database set is not usable, an upgrade is attempted, but the request
					// still fails with 503. The error sent is read from the check object after the
					// upgrade call.
					isValid = databaseUtilityModel.IsValidKICHUBDBSet();

					if (!isValid)
					{
						//Migrate KICHUB in case user want to migrate profile.
						using (AdminToolModel admodel = new AdminToolModel())
						{
							admodel.UpgradeDatabase(false);
						}

						//First let's display fail message from creation db.
						GARDANIXErrorManager.KICHUBError.SimpleErrorStruct gardanixHubError = databaseUtilityModel.GetLastError();
						responseContent = CreateError(gardanixHubError.ErrorCode, gardanixHubError.Parameters);
						responseObject = CreateResponseObject(HttpStatusCode.ServiceUnavailable, responseContent);
					}
				}
			}

			return isValid;
		}

		protected bool CheckDongleIsValidOven(string computerID)
		{
			bool isValid = true;
			return isValid;
		}

		protected bool CheckProfileOnlyMode(string apiName)
		{
			bool isValid = false;
			try
			{
				// When the dongle mode does not allow apiName, a 401 profile-only error is placed
				// in responseObject; exceptions thrown by the check go to returnMessage instead.
				if (!GardanixDongleModel.CheckDongleValidMode(apiName))
				{
					string responseContent = CreateError(GARDANIXErrorManager.LicenseError.PROFILE_ONLY);
					responseObject = CreateResponseObject(HttpStatusCode.Unauthorized, responseContent);
				}
			}
			catch (GARDANIXException kex)
			{
				returnMessage = CreateError(kex, null);
			}
			catch (Exception ex)
			{
				returnMessage = CreateError(ex, MethodInfo.GetCurrentMethod(), null);
			}

			return isValid;
		}

		/// <summary>The path of the file or folder name directly inside folder; a name that is empty or leaves the folder is refused.</summary>
		protected static string PathInFolder(string folder, string name)
		{
			char[] separators = { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
			// Example: folder C:\data with name report.pdf gives C:\data\report.pdf, whose
			// directory equals the normalized folder, so it is returned. Names ..\x.txt (giving
			// C:\x.txt), sub\a.txt (one level deeper) and "" (giving the folder itself, whose
			// parent is C:\) all fail the comparison and throw. Trailing separators are trimmed on
			// both sides, so C:\data\ and C:\data compare equal.
			string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, name)).TrimEnd(separators);
			if (System.IO.Path.GetDirectoryName(path) != System.IO.Path.GetFullPath(folder).TrimEnd(separators))
			{
				throw new ArgumentException("The name must stay inside its folder: " + name);
			}
			return path;
		}

		public static void ReloadDBConnectionConfig()
		{
			// Replacing the static instance means later reads of migrateManager see a manager
			// built after the configuration change; references taken earlier keep the old one.
			migrateManager = new MigrationData.Migration.MigrateManager();
		} // End ReloadDBConnectionConfig

		public static bool CheckDongle()
		{
			try
			{
				// With the dongle feature turned off, the license check is skipped and passes.
				if(!BundleConfig.ENABLE_DONGLE)
				{
					return true;
				}

				return GardanixDongleModel.GetDongleOption().Licence;
			}
			catch (Exception)
			{
				throw;
			}

		}

		protected int GetVantageMode()
		{
			return GardanixDongleModel.GetDongleValidMode();
		}

		protected JObject GetUserSettingFromDB()
		{
			// Reads the setting row of the signed-in user; an empty settingData yields null rather
			// than an empty JSON object.
			string userName = base.User.Identity.Name;

			JObject userSetting = null;
			using (UserSettingManager userSettingManager = new UserSettingManager(GardanixDBContext.GetLoginDBConnectionString()))
			{
				Entities.UserSetting targetUserSettingEntity = userSettingManager.GetUserSetting(userName);
				if (!String.IsNullOrEmpty(targetUserSettingEntity.settingData))
				{
					userSetting = JObject.Parse(targetUserSettingEntity.settingData);
				}
			}

			return userSetting;
		}

		#region CreateError
		
		protected virtual string CreateError(Exception ex, MethodBase mb, string[] parameters = null)
		{
			// Builds the code from prefixLog, the exception, and the declaring namespace, type and
			// method name of mb, so mb must not be null; the message for that code is then looked
			// up with the parameters.
			var errorCode = gardanixErrorManager.GetErrorString(prefixLog, ex, mb.DeclaringType.Namespace, mb.DeclaringType.Name, mb.Name);
			var errorMessage = gardanixErrorManager.GetErrorMessage(errorCode, parameters);

			var errorObj = new { errorCode, errorMessage };
			prefixLog = "";
			return Newtonsoft.Json.JsonConvert.SerializeObject(errorObj);
		}

		protected virtual string CreateError(GARDANIXException kicex, string[] parameters = null)
		{
			var errorCode = gardanixErrorManager.GetErrorString(prefixLog, kicex);
			var errorMessage = gardanixErrorManager.GetErrorMessage(errorCode, parameters);
			
			var errorObj = new { errorCode, errorMessage };
			prefixLog = "";
			return Newtonsoft.Json.JsonConvert.SerializeObject(errorObj);
		}

		protected virtual string CreateError(string errorCode, string[] parameters = null)
		{
			var errorMessage = gardanixErrorManager.GetErrorMessage(errorCode, parameters);

			var errorObj = new { errorCode, errorMessage };
			prefixLog = "";
			return Newtonsoft.Json.JsonConvert.SerializeObject(errorObj);
		}

		/// <summary>
		/// Unlike the other overloads, this one takes the message as given and leaves prefixLog
		/// untouched.
		/// </summary>
		protected virtual string CreateError(string errorCode, string errorMessage)
		{
			var errorObj = new { errorCode, errorMessage };
			return Newtonsoft.Json.JsonConvert.SerializeObject(errorObj);
		}

		#endregion

		#region MSDTC

		/// <summary>
		/// Start MS DTC service
		/// </summary>
		internal void StartMSDTC()
		{
			try
			{
				// Starts the MSDTC Windows service and waits up to five seconds for Running; a
				// timeout or start failure is written to the console as error JSON rather than
				// thrown.
				ServiceController msdtc = new ServiceController("MSDTC");
				msdtc.Start();
				TimeSpan timeout = new TimeSpan(0, 0, 5);
				msdtc.WaitForStatus(ServiceControllerStatus.Running, timeout);
			}
			catch (Exception ex)
			{
				Console.WriteLine(CreateError(ex, MethodInfo.GetCurrentMethod(), null));
			}
		}

		/// <summary>
		/// Stop MS DTC service
		/// </summary>
		internal void StopMSDTC()
		{
			try
			{
				// Mirrors StartMSDTC: waits up to five seconds for Stopped, and failures are only
				// written to the console.
				ServiceController msdtc = new ServiceController("MSDTC");
				msdtc.Stop();
				TimeSpan timeout = new TimeSpan(0, 0, 5);
				msdtc.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
			}
			catch (Exception ex)
			{
				Console.WriteLine(CreateError(ex, MethodInfo.GetCurrentMethod(), null));
			}
		}

		/// <summary>
		/// Check MS DTC service is running or not
		/// </summary>
		/// <returns>is DTC running</returns>
		internal bool IsMSDTCRunning()
		{
			// Any status other than Running, including StartPending, counts as not running;
			// nothing is caught here, so an error reading Status reaches the caller.
			bool isRun = true;
			ServiceController msdtc = new ServiceController("MSDTC");
			if (msdtc.Status != ServiceControllerStatus.Running)
			{
				isRun = false;
			}
			return isRun;
		}

		#endregion
	}
}
