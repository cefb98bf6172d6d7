namespace GALREVAN.SLibrary.ExtendBusiness.Models
{
    /// <summary>
    /// Row of BctkLoaiThe; none of its columns is read.
    /// </summary>
    public class ThongKeTheoLoaiTheResponseModel
    {
    }
}
