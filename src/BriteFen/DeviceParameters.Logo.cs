using System;

namespace BriteFen
{
    public partial class DeviceParameters
    {
        public void ShowLogoDialog(string p_Message) { throw new NotImplementedException(); }
    }
}
