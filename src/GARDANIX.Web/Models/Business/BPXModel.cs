/*
 * Holds data access objects for BPX setup, profile-bound virtual data and ARM machine data, plus a
 * zoom chart generator. The parameterless constructor binds the virtual DAO to the current
 * Profile.ProfileID. CreateVP reads recipe heat-zone data into a local struct by reference.
 */
namespace GARDANIX.Web.Models.Business
{
    using GARDANIX.Web.Models.DAOs;
    using GARDANIX.Web.Models.Taltatia;
    using GARDANIX.Web.Utility;
    using KICARMViewerDll;
    using KICARMViewerDll.Data;
    using KICARMViewerDll.PlotPanel;
    using KICARMViewerDll.UIApperance;
    using GARDANIXDongle;
    using GARDANIXDontRepeat.GARDANIXMessageSender;
    using GARDANIXDontRepeat.GARDANIXTimer;
    using GARDANIXProfileLib;
    using GARDANIXUtility;
    using System.Management;
    using System.Security.Cryptography;

    public class BPXModel
    {
        #region Member

        private BPXDAO _bpxDAO;
        private VirtualDAO _virtualDAO;
        private ARMMachineDAO _armMachineDAO;
        private DataZoomChartGenerator _zoomChartGenerator;

        /// <summary>
        /// Exposes the BPX DAO created in the constructor.
        /// </summary>
        public BPXDAO OpenBpxSetupDAO
        {
            get
            {
                return _bpxDAO;
            }
        }

        public VirtualDAO VirtualDAO
        {
            get
            {
                return _virtualDAO;
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Uses the static Profile.ProfileID as it is when the model is constructed.
        /// </summary>
        public BPXModel() : 
            this(Profile.ProfileID)
        { }

        public BPXModel(long profileID) : 
            base()
        {
            _bpxDAO = new BPXDAO();
            // Only the virtual DAO is tied to the profile ID; the other members are built without
            // it.
            _virtualDAO = new VirtualDAO(profileID);
            _armMachineDAO = new ARMMachineDAO();
            _zoomChartGenerator = new DataZoomChartGenerator(); 
        }
        #endregion

        //special vp create button excute method.
        public void CreateVP()
        {
            // default(HeatZone) gives the struct a defined value before it is passed by reference
            // to GetRecipeData.
            HeatZone stHeatZone = default(HeatZone);
            GARDANIXUtility.GetRecipeData(ref stHeatZone);
        }
    }
}
