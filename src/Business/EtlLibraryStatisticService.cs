/*
 * Builds monthly library statistics from orders, reader accounts and catalog nodes, stores them,
 * and reads them back merged. SaveAsync calls GenerateStatistic once per requested month (all
 * twelve when Month is 0) and passes the whole list to the repository in one call. JobSaveAsync
 * queues SaveAsync through Hangfire for the month of a given date. GetAsync loads stored records
 * matching a query and folds them into one record: breakdown lists are merged by key and label,
 * monthly counts are summed, and the two clock-based counts come from the first record. The only
 * shared state is the injected services.
 */
using Hangfire;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Hangfire;
using GALREVAN.Identity.Business;
using GALREVAN.Identity.Entities.Enums;
using GALREVAN.Identity.Entities;
using GALREVAN.Identity.Models.UserModels;
using GALREVAN.OrderService.Business;
using GALREVAN.OrderService.Entities.Enums;
using GALREVAN.OrderService.Entities.Interfaces;
using GALREVAN.SLibrary.Entities.Model;
using GALREVAN.FileManagementService.Business;
using GALREVAN.FileManagementService.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GALREVAN.Metadata.Models.Query;
using GALREVAN.Framework.Entities.Metadata;
using GALREVAN.Framework.Entities;

namespace GALREVAN.SLibrary.Business
{
    public class EtlLibraryStatisticService : IEtlLibraryStatisticService
    {
        /// <summary>
        /// Giao tiep voi caua CSDL
        /// </summary>
        private readonly IEtlLibraryStatisticRepository _libraryStatisticRepository;
        /// <summary>
        /// Source of borrow orders, queried three times per generated month: for daily borrowers,
        /// loans due soon, and orders created in the month.
        /// </summary>
        private readonly IOrderService _orderService;
        /// <summary>
        /// Source of reader accounts, counted per reader group for each month.
        /// </summary>
        private readonly IUserService _userService;
        /// <summary>
        /// Source of catalog nodes, queried for "variant" and "filenet-record" nodes created in the
        /// month.
        /// </summary>
        private readonly INodeService _nodeService;

        /// <summary>
        /// Xử lý
        /// </summary>
        public EtlLibraryStatisticService(IEtlLibraryStatisticRepository libraryStatisticRepository, IOrderService orderService, IUserService userService, INodeService nodeService)
        {
            _orderService = orderService;
            _userService = userService;
            _nodeService = nodeService;

            _libraryStatisticRepository = libraryStatisticRepository;
        
        }

        /// <summary>
        /// As a queued job, the filter stops a second save of the same month from being queued while
        /// one is already waiting.
        /// </summary>
        [DisableMultipleQueuedItemsFilter]
        public async Task<List<Entities.EtlLibraryStatistic>> SaveAsync(Guid applicationId, ETLLibraryStatisticQueryModel model)
        {
            List<Entities.EtlLibraryStatistic> listStatisticLibrary = new List<Entities.EtlLibraryStatistic>();
            // Month 0 means the whole year: months 1 to 12 are generated one after another, so the
            // list is in month order. Any other value goes to new DateTime, which throws
            // ArgumentOutOfRangeException outside 1 to 12.
            if (model.Month == 0)
            {
                // Hàm này xử lý dữ liệu ETL
                for (int i = 1; i <= 12; i++)
                {
                    Entities.EtlLibraryStatistic etlLibraryStatistic = await GenerateStatistic(applicationId, i, model.Year);
                    listStatisticLibrary.Add(etlLibraryStatistic);
                }

            }
            else
            {
                Entities.EtlLibraryStatistic etlLibraryStatistic = await GenerateStatistic(applicationId, model.Month, model.Year);
                listStatisticLibrary.Add(etlLibraryStatistic);
            }

            // All months reach the repository in a single call, after every month has been
            // generated, so an exception in any month leaves the whole batch unsaved.
            return await _libraryStatisticRepository.SaveAsync(applicationId, listStatisticLibrary);
        }
        /// <summary>
        /// Builds one month's record from six service calls. The month window drives the user
        /// query, both node queries and the created-on order query, while daily borrowers and loans
        /// due soon come from the current clock.
        /// </summary>
        private async Task<Entities.EtlLibraryStatistic> GenerateStatistic(Guid applicationId, int month, int year)
        {
           
            var fromDate = new DateTime(year, month, 1);
            // The last day of the month is day 1 plus one month, minus one day. A 30-day month
            // gives day 30, and December rolls into January of the next year before stepping back
            // to day 31.
            var toDate = new DateTime(year, month, 1).AddMonths(1).AddDays(-1);

            // Số lượng độc giả được lấy ra từ số lượng muontrutiepmat
            // Đăng ký trực tiếp
            var queryModelMuonTrucTiep = new BaseOrderQueryModel()
            {
                Type = "borrow",
                PageSize = 999,
                // mượn trong ngày
                MetaDataQueries = new List<MetadataFilterQuery>()
                            {
                                new MetadataFilterQuery()
                                {
                                    CombineOperators = "AND",
                                    LinkCombineOperators = "OR",
                                    Filters = new List<MetadataFilterObject>()
                                    {
                                        new MetadataFilterObject()
                                        {
                                            LinkCombineOperators = "OR",
                                            FieldName = "NgayMuon",
                                            Compare = new List<CompareModel>()
                                            {
                                                new CompareModel()
                                                {
                                                    FieldValues = DateTime.Now.ToString("yyyy-MM-dd"),
                                                    FieldOperator = "INCLUDE",
                                                    DataType = "LIST"

                                                }
                                            }
                                        },
                                    }
                                }
                            }
            };
            var resultMuonTrucTiep = await _orderService.GetAllAsync(applicationId, queryModelMuonTrucTiep);

            // Counts readers, not orders: with Distinct on CustomerId, three orders placed by two
            // customers give 2.
            List<string> borrowedForDay = resultMuonTrucTiep.Content
                .Select(x => x.CustomerId)
                .Distinct()
                .ToList();


            // Số sách sắp đến hạn trả trong 7 ngày tiếp theo
            var queryModelLoanSoonDueIn7Days = new BaseOrderQueryModel()
            {
                Type = "borrow",
                PageSize = 999,
                CustomTermEndDateFrom = DateTime.UtcNow,
                CustomTermEndDateTo = DateTime.UtcNow.AddDays(7)
            };
            // Loans whose term ends between now (UTC) and seven days later.
            var resultLoanSoonDueIn7Days = await _orderService.GetAllAsync(applicationId, queryModelLoanSoonDueIn7Days);
            var orderGroups = resultLoanSoonDueIn7Days.Content;

            // Số sách sắp đến hạn trả trong 7 ngày tiếp theo
            List<ILineItem> booksDueWithin7Days = new List<ILineItem>();

            foreach (var orderGroup in orderGroups)
            {
                // Only line items on each order's first "borrow" form are counted. The null checks
                // skip orders where that form or its item list is missing, so the total counts
                // books rather than orders.
                var borrowForm = orderGroup.GetOrCreateFirstForm("borrow");

                if (borrowForm?.LineItems != null && borrowForm.LineItems.Any())
                {
                    booksDueWithin7Days.AddRange(borrowForm.LineItems);
                }
            }

            // Số lượng độc giả đăng ký trực tiếp chưa được duyệt
            var queryModelMuonDat = new BaseOrderQueryModel()
            {
                Type = "borrow",
                PageSize = 999,
                CreateOnDateFrom = fromDate,
                CreateOnDateTo = toDate
            };
            var resultMuonDat = await _orderService.GetAllAsync(applicationId, queryModelMuonDat);
            var orderMuonDatGroups = resultMuonDat.Content;

            // Pending registrations are the month's orders still in the Initialized status. The
            // same order list is reused below to count borrowed books of every status.
            List<IOrderGroup> registerPendingBorrow = orderMuonDatGroups
                .Where(x => x.StatusEnumObj == OrderStatusEnum.Initialized)
                .ToList();

            // Số sách được mượn trực tiếp
            List<ILineItem> allLineItems = new List<ILineItem>();
            foreach (var orderGroup in orderMuonDatGroups)
            {
                var borrowForm = orderGroup.GetOrCreateFirstForm("borrow");

                if (borrowForm?.LineItems != null && borrowForm.LineItems.Any())
                {
                    allLineItems.AddRange(borrowForm.LineItems);
                }
            }

            // Borrowed books are grouped by document classification, with the ArchiveTypeId value
            // as key and its display text as label. Items without metadata fall into one group
            // with null key and label. Example: items of classes A, A and B give counts 2 and 1.
            var borrowedBooksCounts = allLineItems
                .GroupBy(x => new
                {

                    ArchiveTypeId = x.MetadataContentObjs?.GetFieldValueTexts("ArchiveTypeId"),
                    ArchiveTypeName = x.MetadataContentObjs?.GetMetadataTextValue("ArchiveTypeId"),
                })
                .Select(z => new LibraryCount()
                {
                    Key = z.Key.ArchiveTypeId,
                    Label = z.Key.ArchiveTypeName,
                    Value = z.Count(),
                });
            List<LibraryCount> borrowedBooksCountObj = new List<LibraryCount>();
            borrowedBooksCountObj.AddRange(borrowedBooksCounts);

            // Every reader account created in the month is read and grouped, however many there are.
            var users = await _userService.ListAsync(applicationId, new UserQueryModel()
            {
                PageSize = int.MaxValue,
                UserTypes = new List<UserTypeEnum> { UserTypeEnum.Reader },
                CreatedOnDateFrom = fromDate,
                CreatedOnDateTo = toDate
            });
            // Readers are grouped by GroupId and GroupName together, so one id that appears with
            // two names yields two entries.
            var readerCounts = users
                .GroupBy(x => new
                {
                    groupId = x.GroupId, groupName = x.GroupName
                })
                .Select(z => new LibraryCount()
                {
                    Key = z.Key.groupId.ToString(),
                    Label = z.Key.groupName,
                    Value = z.Count(),
                });
            List<LibraryCount> readerCountObj = new List<LibraryCount>();
            readerCountObj.AddRange(readerCounts);

            // số lượng biên mục sách được thống kê theo phân loại tài liệu
            var queryModelRegisterIndividual = new NodeQueryModel()
            {
                PageSize = 999,
                Type = "variant", // biến thể
                CreatedOnDateFrom = fromDate,
                CreatedOnDateTo = toDate
            };
            // danh sách sách mở rộng đã xử lý: có nhan đề
            var variant = await _nodeService.GetAllAsync(applicationId, queryModelRegisterIndividual);
            // xác định số lượng đăng ký biên mục sách cá thể
            var queryModelNhanDe = new NodeQueryModel()
            {
                PageSize = 999,
                Type = "filenet-record", // tài liệu
                CreatedOnDateFrom = fromDate,
                CreatedOnDateTo = toDate
            };
            // Catalog records created in the month. Only the count of variants is kept, but these
            // records are broken down per classification below.
            var resultRegister = await _nodeService.GetAllAsync(applicationId, queryModelNhanDe);
            var nhanDes = resultRegister.Content;
            var totalRegisters = nhanDes.Count();

            // danh sách tổng số lượng sách theo phân loại tài liệu
            var booksCountObjs = resultRegister.Content
                .GroupBy(x => new
                {
                    ArchiveTypeId = x.MetadataObj?.GetMetaFieldValue("ArchiveTypeId"),
                    ArchiveTypeName = x.MetadataObj?.GetMetaFieldValueTexts("ArchiveTypeId"),
                })
                .Select(z => new LibraryCount()
                {
                    Key = z.Key.ArchiveTypeId,
                    Label = z.Key.ArchiveTypeName,
                    Value = z.Count(),
                })
                .ToList();

            // The scalar fields hold counts and the three list fields hold per-key breakdowns,
            // which GetAsync later sums or picks when several months are read.
            var result = new Entities.EtlLibraryStatistic
            {
                BorrowedForDay = borrowedForDay.Count,
                RegisterIndividual = variant.Content.Count(),
                RegisterPendingBorrow = registerPendingBorrow.Count(),
                BooksDueWithin7Days = booksDueWithin7Days.Count(),
                ReaderCountObjs = readerCountObj,
                BooksCountObjs = booksCountObjs,
                BorrowedBooksCountObjs = borrowedBooksCountObj,
                Month = month,
                Year = year,
            };
            result.ApplicationId = applicationId;
            return result;
        }

        /// <summary>
        /// Reads the stored records matching the model and folds them into one record, so a query
        /// covering several months returns one combined view. Returns null when nothing is stored.
        /// </summary>
        public async Task<Entities.EtlLibraryStatistic> GetAsync(Guid applicationId, ETLLibraryStatisticQueryModel model)
        {
            var data = await _libraryStatisticRepository.GetAsync(applicationId, model);
            if (data.Count() == 0)
            {
                return null;
            }

            List<LibraryCount> borrowedBooksCountObj = new List<LibraryCount>();
            List<LibraryCount> readerCountObj = new List<LibraryCount>();
            List<LibraryCount> booksCountObjs = new List<LibraryCount>();

            // Breakdown lists from every record are concatenated first, so entries from different
            // months can be merged by key and label.
            foreach (var include in data)
            {
                borrowedBooksCountObj.AddRange(include.BorrowedBooksCountObjs);
                readerCountObj.AddRange(include.ReaderCountObjs);
                booksCountObjs.AddRange(include.BooksCountObjs);
            }

            //Gop theo LibraryCount
            List<LibraryCount> borrowedBooksTotals = borrowedBooksCountObj
                .GroupBy(g => new
                {
                    g.Key,
                    g.Label
                })
                .Select(g => new LibraryCount
                {
                    Key = g.Key.Key,
                    Label = g.Key.Label,
                    Value = g.Sum(x => x.Value),
                }).ToList();
            List<LibraryCount> readerTotals = readerCountObj
                .GroupBy(g => new
                {
                    g.Key,
                    g.Label
                })
                .Select(g => new LibraryCount
                {
                    Key = g.Key.Key,
                    Label = g.Key.Label,
                    Value = g.Sum(x => x.Value),
                }).ToList();
            List<LibraryCount> booksTotals = booksCountObjs
                .GroupBy(g => new
                {
                    g.Key,
                    g.Label
                })
                .Select(g => new LibraryCount
                {
                    Key = g.Key.Key,
                    Label = g.Key.Label,
                    Value = g.Sum(x => x.Value),
                }).ToList();


            // Monthly counts are summed across records, but BorrowedForDay and BooksDueWithin7Days
            // come from the first record only, because both were computed from the clock at save
            // time rather than from the stored month.
            var result = new Entities.EtlLibraryStatistic
            {
                BorrowedForDay = data.FirstOrDefault().BorrowedForDay,
                RegisterIndividual = data.Sum(x => x.RegisterIndividual),
                RegisterPendingBorrow = data.Sum(x => x.RegisterPendingBorrow),
                BooksDueWithin7Days = data.FirstOrDefault().BooksDueWithin7Days,
                BooksCountObjs = booksTotals,
                ReaderCountObjs = readerTotals,
                BorrowedBooksCountObjs = borrowedBooksTotals
            };
            result.ApplicationId = applicationId;
            // Year and Month are copied from the query model, not from the stored records.
            result.Year = model.Year;
            result.Month = model.Month;
            return result;
        }



        /// <summary>
        /// The filter on SaveAsync stops a second save of the same month from being queued while one
        /// is already waiting.
        /// </summary>
        public void JobSaveAsync(Guid applicationId, DateTime date)
        {

            // Each job covers only the month of the given date, never the whole year. Hangfire
            // records the call and its arguments and runs SaveAsync later on a worker, so this
            // method returns before anything is generated.
            BackgroundJob.Enqueue(() => this.SaveAsync(applicationId, new ETLLibraryStatisticQueryModel()
            {
                Month = date.Month,
                Year = date.Year
            }));
        }
    }
}
