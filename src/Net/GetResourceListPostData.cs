namespace QuabeLio.Net
{
    using System;
    using System.Globalization;

    using Tallerel.Net;

    /// <summary>
    /// Form for GetResourceList: the period as local times in the sortable "s" format, and the
    /// owner's user id (zero or less means any owner).
    /// </summary>
    public class GetResourceListPostData : FormHttpPostData
    {
        public GetResourceListPostData(DateTime from, DateTime to, int ownerId)
        {
            Add("from", from.ToString(Constants.XmlSerializebleDateFormat, CultureInfo.InvariantCulture));
            Add("to", to.ToString(Constants.XmlSerializebleDateFormat, CultureInfo.InvariantCulture));
            Add("ownerId", ownerId.ToString(CultureInfo.InvariantCulture));
        }
    }
}
