using System;

namespace GARDANIXPredictionCrossPlatform
{
    /// <summary>The baseline profile of a virtual profile (VP): a profile that the VP calculation of a board is applied to.</summary>
    [Serializable]
    public class CPFVPData : CMainProfileStructure
    {
    }
}
