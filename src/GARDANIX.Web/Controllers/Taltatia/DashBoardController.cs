/*
 * Serves dashboard data: a cached list of the most recent profiles, the live oven list and a ping.
 * The static RecentProfiles cache, capped by RecentProfileNumber, is filled from the database by
 * SetRecentProfileList and kept current by GetRecentProfileNew as profiles are calculated; lockObj
 * guards the cache in the callers that take it. GetRecentProfiles copies the cache under the lock,
 * then converts profile units for the current user outside it. Actions marked DeflateCompression
 * have their response bodies deflated by the filter and CompressionHelper defined at the end.
 */
using KICARMViewerDll.LiveOvenManager;
using GARDANIXDataBusiness.BusinessLogic;
using GARDANIXDataStructure;
using GARDANIXPredictionCrossPlatform;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using GARDANIX.Web.Models.Business;
using GARDANIX.Web.Models.DashBoard;
using GARDANIX.Web.Models.GardanixProfile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.IO;
using GARDANIXUtility;
using GARDANIX.Web.Utility;
using GARDANIX.Web.Controllers.Taltatia;
using GARDANIX.Web.DataLayer;
using GARDANIX.Web.Models.Logs;
using LogManager = GARDANIXFileIO.Log.LogFile;
using GARDANIX.Web.Models.Business.DB;

namespace GARDANIX.Web.Controllers.Taltatia
{
	[Authorize]
	[RoutePrefix("api/DashBoard")]
	public class DashBoardController : BaseApiController
	{
		private static string _LogFile = AppDomain.CurrentDomain.BaseDirectory + "\\Log\\DashBoardController.log";
		private static List<RecentProfile> RecentProfiles = null;
		/// <summary>
		/// Cap on cached profiles: it sets how many rows the initial query fetches and when
		/// GetRecentProfileNew must evict an entry.
		/// </summary>
		private static int RecentProfileNumber = 4;
		private static Object lockObj = new Object();// to prevent the deadlock
		/// <summary>
		/// Reloads only when the cache is empty or isforce is set; every caller in this file holds
		/// lockObj before calling it.
		/// </summary>
		public static void SetRecentProfileList(bool isforce = false)
		{
			if ((RecentProfiles == null || RecentProfiles.Count == 0) | isforce)
			{
				try
				{
					using (ProfileModel prof = new ProfileModel())
					{
						List<DashBoardRecentProfile> lst = prof.GetTopProfile(RecentProfileNumber);
						if (lst != null && lst.Count > 0)
						{
							int total = lst.Count - 1;
							if (RecentProfiles == null)
							{
								RecentProfiles = new List<RecentProfile>();
							}
							else
							{
								RecentProfiles.Clear();  // clear from last call
							}
							// Items are added from last to first, and the list is re-sorted newest
							// first by start time after each add, so the final order does not
							// depend on the query's order.
							for (int j = total; j >= 0; j--)
							{
								prof.LimitTheMaxPWIValue(lst[j].mainProfile);
								MainProfileInterface profile = lst[j].mainProfile;
								RecentProfiles.Add(new RecentProfile { startTime = lst[j].mainProfile.profileStartTime, mainProfile = profile, profileID = lst[j].profileID });
								RecentProfiles = RecentProfiles.OrderByDescending(x => x.startTime).ToList();
							}
						}
						else
						{
							RecentProfiles = new List<RecentProfile>();
						}
					}
				}
				catch (Exception ex)
				{
					// Errors are only logged, so after a failure the cache can be left cleared or
					// partly filled.
					LogManager.WriteLog("DashBoardController -SendRecentProfile: " + ex.Message, _LogFile);
				}
			}

		}

		/// <summary>
		/// get recent profiles as per last calculate time.
		/// </summary>
		public static object GetRecentProfileNew(Guid profileID, long? startTime,ResponseType type)
		{
			lock (lockObj)
			{
				object obj = null;
				try
				{
					bool isUpdate = false;

					// A successful update of a cached profile removes its old entry so the reload
					// below replaces it; a profile not in the cache is ignored.
					if (type == ResponseType.IS_SUCCESS_UPDATE)
					{
						if (RecentProfiles != null)
						{
							var existingProfile = RecentProfiles.FirstOrDefault(p => p.profileID == profileID);
							if (existingProfile != null)
							{
								isUpdate = true;
								RecentProfiles.Remove(existingProfile);
							}
							else
							{
								isUpdate = false;
							}
						}
					}
					else if (startTime.HasValue)
					{
						// Cache not loaded yet: it is loaded from the database, and no single
						// profile is added on this call.
						if (RecentProfiles == null)
						{
							SetRecentProfileList(false);
						}
						else if (RecentProfiles.Count < RecentProfileNumber) //take it as the profile is already in recent profiles
						{
							isUpdate = true;
						}
						else if (RecentProfiles != null && RecentProfiles.Count > (RecentProfileNumber - 1))
						{
							RecentProfile lastOne = RecentProfiles.OrderByDescending(x => x.startTime).LastOrDefault();
							if (lastOne != null)
							{
								if (startTime >= lastOne.startTime)
								{
									isUpdate = true;
									RecentProfiles.Remove(lastOne);
								}
							}
							else
							{
								isUpdate = false;
							}
						}
					}
					// Loads the profile by id, runs the prediction, limits the PWI value, converts
					// it with no user setting, then inserts it and re-sorts the cache newest
					// first.
					if (isUpdate)
					{
						using (GARDANIXProfileManagers manager = new GARDANIXProfileManagers())
						{
							DashBoardRecentProfile dashBoardRecentProfile = new DashBoardRecentProfile(new CMainProfileStructure());
							MainProfileInterface theProfile = dashBoardRecentProfile.mainProfile;
							manager.GetMainProfile(profileID, ref theProfile);
							dashBoardRecentProfile.profileID = profileID;
							VTCalculation.AutoPrediction(theProfile, false, true, null);
							using (ProfileModel prof = new ProfileModel())
							{
								prof.LimitTheMaxPWIValue(theProfile);
								obj = prof.ConvertProfileUnit(theProfile,null);
								RecentProfile recentProfile = new RecentProfile { startTime = theProfile.profileStartTime, mainProfile = obj, profileID = dashBoardRecentProfile.profileID };
								RecentProfiles.Add(recentProfile);
								RecentProfiles = RecentProfiles.OrderByDescending(x => x.startTime).ToList();
								// The caller receives the RecentProfile wrapper, not the bare
								// converted profile.
								obj = recentProfile;
							}
						}
					}
				}
				catch (Exception ex)
				{
					LogManager.WriteLog("DashBoardController - GetRecentProfileNew: " + ex.Message, _LogFile);
				}
				return obj;
			}
		}


		/// <summary>
		/// Forces a reload and returns a copy, so callers can iterate without holding the lock; the
		/// result is null if the cache was never created.
		/// </summary>
		public static List<RecentProfile> CalculateAndGetRecentProfiles()
		{
			lock (lockObj)
			{
				SetRecentProfileList(true);
				return RecentProfiles?.ToList();
			}
		}

		/// <summary>
		/// Gets a list of recently activated profiles.
		/// </summary>
		[Authorize, DeflateCompression]
		[HttpGet]
		[Route("GetRecentProfiles")]
		public IHttpActionResult GetRecentProfiles()
		{
			try
			{
				List<RecentProfile> recentProfiles;
				// Only the copy is taken under the lock; the per-user conversion below runs
				// unlocked.
				lock (lockObj)
				{
					SetRecentProfileList(false);
					if (RecentProfiles == null)
					{
						RecentProfiles = new List<RecentProfile>();
					}
					recentProfiles = RecentProfiles.ToList();
				}
				
				List<RecentProfile> newRecentProfiles = new List<RecentProfile>();
				using (GARDANIX.Web.Models.Business.ProfileModel prof = new GARDANIX.Web.Models.Business.ProfileModel())
				{
					prof.InitUserSetting(User.Identity.Name);
					foreach (var item in recentProfiles)
					{
						// Entries whose profile is exactly CMainProfileStructure are converted
						// with this user's settings, and other entries pass through unchanged.
						// startTime is not copied, so it is 0 in the response.
						if (item.mainProfile.GetType() == typeof(CMainProfileStructure))
						{
							var obj=  prof.ConvertProfileUnit( (CMainProfileStructure)item.mainProfile,null);
							newRecentProfiles.Add(new RecentProfile { profileID = item.profileID, mainProfile = obj });
						}
						else
						{
							newRecentProfiles.Add(new RecentProfile { profileID = item.profileID, mainProfile = item.mainProfile });
						}

					}
				}
				returnObject = newRecentProfiles;
			}
			catch (GARDANIXException kex)
			{
				returnMessage = CreateError(kex, null);
				LogManager.WriteLog("Error GetRecentProfiles - kex: " + kex.Message, _LogFile);
			}
			catch (Exception ex)
			{
				returnMessage = CreateError(new GARDANIXException(ex), null);
				LogManager.WriteLog("Error GetRecentProfiles: " + ex.Message, _LogFile);
			}

			return CreateActionResult();
		}

		[Authorize, DeflateCompression]
		[HttpGet]
		[Route("GetLiveOvenList")]
		public IHttpActionResult GetLiveOven()
		{
			try
			{
				// Reads the live oven list held by another controller's static manager and returns
				// a ToList copy.
				returnObject = VTARMViewerController.liveOvenManager.GARDANIXLiveOvenList.ToList();
			}
			catch (GARDANIXException kex)
			{
				returnMessage = CreateError(kex, null);
				LogManager.WriteLog("Error GetLiveOvenList - kex: " + kex.Message, _LogFile);
			}
			catch (Exception ex)
			{
				returnMessage = CreateError(new GARDANIXException(ex), null);
				LogManager.WriteLog("Error GetLiveOvenList: " + ex.Message, _LogFile);
			}
			return CreateActionResult();
		}

		/// <summary>
		/// Checks if the WebApi is responsive
		/// </summary>
		/// <returns>Ok</returns>
		[AllowAnonymous, DeflateCompression]
		[HttpPost]
		[Route("Ping")]
		public IHttpActionResult Ping()
		{
			// Anonymous POST that returns 200 with "Ok" whenever the API can run an action.
			returnObject = DashBoardController.OK_TEXT;
			return CreateActionResult();
		}

		protected override void Dispose(bool disposing)
		{
			// Forces a full garbage collection every time this controller is disposed.
			GC.Collect();
			base.Dispose(disposing);
		}

	}

	

	/// <summary>
	/// startTime only orders the cache; mainProfile holds either a raw profile structure or an
	/// already converted object.
	/// </summary>
	public class RecentProfile
	{
		public long startTime { get; set; }
		public Guid profileID { get; set; }
		public object mainProfile { get; set; }
	}

	/// <summary>
	/// Replaces the response body with its deflated bytes and sets Content-encoding deflate and
	/// Content-Type application/json. A null body becomes an empty byte array. Any exception, such
	/// as a null Response when the action threw, is swallowed, and the rest of the rewrite is
	/// skipped.
	/// </summary>
	public class DeflateCompressionAttribute : System.Web.Http.Filters.ActionFilterAttribute
	{
		public override void OnActionExecuted(System.Web.Http.Filters.HttpActionExecutedContext actContext)
		{

			try
			{
				var content = actContext.Response.Content;
				// .Result blocks the request thread until the whole body is buffered.
				var bytes = content == null ? null : content.ReadAsByteArrayAsync().Result;
				var zlibbedContent = bytes == null ? new byte[0] :
                    CompressionHelper.DeflateByte(bytes);
				actContext.Response.Content = new System.Net.Http.ByteArrayContent(zlibbedContent);
				// The original Content-Type is dropped, so the deflated body is labeled JSON
				// whatever the action returned.
				actContext.Response.Content.Headers.Remove("Content-Type");
                actContext.Response.Content.Headers.Add("Content-encoding", "deflate");
				actContext.Response.Content.Headers.Add("Content-Type", "application/json");
			}
			catch { }

			base.OnActionExecuted(actContext);
		}
	}

	public class CompressionHelper
	{
		/// <summary>
		/// Compresses with raw deflate at BestSpeed, and null input returns null. The compressor
		/// must be disposed before ToArray so its final block is flushed into output.
		/// </summary>
		public static byte[] DeflateByte(byte[] str)
		{
			if (str == null)
			{
				return null;
			}

			using (var output = new MemoryStream())
			{
				using (var compressor = new Ionic.Zlib.DeflateStream(
                    output, Ionic.Zlib.CompressionMode.Compress, Ionic.Zlib.CompressionLevel.BestSpeed))
				{
					compressor.Write(str, 0, str.Length);
				}
                
				return output.ToArray();
			}
		}
	}
}
