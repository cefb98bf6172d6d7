namespace GALREVAN.SLibrary.Entities.Model
{
    /// <summary>
    /// Month and year of a statistic run; Month 0 stands for the whole year.
    /// </summary>
    public class ETLLibraryStatisticQueryModel
    {
        public int Month { get; set; }
        public int Year { get; set; }
    }
}
