using GALREVAN.SLibrary.Entities.Model;
using System;
using System.Collections.Generic;

namespace GALREVAN.SLibrary.Entities
{
    /// <summary>
    /// Library figures of one month, table EtlLibraryStatistics; the count lists are stored as JSON.
    /// </summary>
    public class EtlLibraryStatistic
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }
        public int BorrowedForDay { get; set; }
        public int RegisterIndividual { get; set; }
        public int RegisterPendingBorrow { get; set; }
        public int BooksDueWithin7Days { get; set; }
        public List<LibraryCount> ReaderCountObjs { get; set; }
        public List<LibraryCount> BooksCountObjs { get; set; }
        public List<LibraryCount> BorrowedBooksCountObjs { get; set; }
    }
}
