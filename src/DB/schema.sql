-- SLibrary database schema (MariaDB 10.11), created at program start when missing.
-- Statements are separated by a line holding only ";;" (statements carry no trailing ";"), so that
-- the stored procedures below may hold ";" in their bodies. To run this file with the mysql
-- client, put "DELIMITER ;;" before it: (echo 'DELIMITER ;;'; cat schema.sql) | mysql <database>
-- Tables and columns match SLibraryDbContext exactly: table = DbSet name, column = property name;
-- Guid = CHAR(36), enum = INT, bool = TINYINT(1), decimal = DECIMAL(18,2), DateTime = DATETIME(6),
-- lists of plain objects (MetaField, LibraryCount) and FileMetadataObject = JSON text in LONGTEXT.

CREATE TABLE IF NOT EXISTS `BaseCategories` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `Type` longtext CHARACTER SET utf8mb4 NULL,
    `Code` longtext CHARACTER SET utf8mb4 NULL,
    `Name` longtext CHARACTER SET utf8mb4 NULL,
    `DisplayName` longtext CHARACTER SET utf8mb4 NULL,
    `Order` int NULL,
    `Status` tinyint unsigned NOT NULL,
    CONSTRAINT `PK_BaseCategories` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `EtlLibraryStatistics` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `Month` int NOT NULL,
    `Year` int NOT NULL,
    `BorrowedForDay` int NOT NULL,
    `RegisterIndividual` int NOT NULL,
    `RegisterPendingBorrow` int NOT NULL,
    `BooksDueWithin7Days` int NOT NULL,
    `ReaderCountObjs` longtext CHARACTER SET utf8mb4 NULL,
    `BooksCountObjs` longtext CHARACTER SET utf8mb4 NULL,
    `BorrowedBooksCountObjs` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_EtlLibraryStatistics` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `IdmUsers` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `UserName` longtext CHARACTER SET utf8mb4 NULL,
    `Name` longtext CHARACTER SET utf8mb4 NULL,
    `Type` int NOT NULL,
    `GroupId` char(36) COLLATE ascii_general_ci NULL,
    `GroupName` longtext CHARACTER SET utf8mb4 NULL,
    `GroupType` longtext CHARACTER SET utf8mb4 NULL,
    `CreatedOnDate` datetime(6) NULL,
    CONSTRAINT `PK_IdmUsers` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `Nodes` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `ParentId` char(36) COLLATE ascii_general_ci NULL,
    `Code` longtext CHARACTER SET utf8mb4 NULL,
    `Name` longtext CHARACTER SET utf8mb4 NULL,
    `Type` longtext CHARACTER SET utf8mb4 NULL,
    `Description` longtext CHARACTER SET utf8mb4 NULL,
    `ImageUrl` longtext CHARACTER SET utf8mb4 NULL,
    `MetaContentType` longtext CHARACTER SET utf8mb4 NULL,
    `IsPublish` tinyint(1) NOT NULL,
    `IsSearchable` tinyint(1) NOT NULL,
    `CreatedOnDate` datetime(6) NULL,
    `StatusObj` int NOT NULL,
    `NodeTypeObj` int NOT NULL,
    `FileMetadataObject` longtext CHARACTER SET utf8mb4 NULL,
    `MetadataObj` longtext CHARACTER SET utf8mb4 NULL,
    `MetadataContentObj` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_Nodes` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `OrderGroups` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `Type` longtext CHARACTER SET utf8mb4 NULL,
    `OrderNumber` longtext CHARACTER SET utf8mb4 NULL,
    `CustomerId` longtext CHARACTER SET utf8mb4 NULL,
    `CustomerName` longtext CHARACTER SET utf8mb4 NULL,
    `CustomTermEndDate` datetime(6) NULL,
    `StatusEnumObj` int NOT NULL,
    `CreatedByUserId` char(36) COLLATE ascii_general_ci NULL,
    `LastModifiedByUserId` char(36) COLLATE ascii_general_ci NULL,
    `CreatedOnDate` datetime(6) NULL,
    `LastModifiedOnDate` datetime(6) NULL,
    `MetadataContentObjs` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_OrderGroups` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `OrderPayments` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `OrderFormId` char(36) COLLATE ascii_general_ci NULL,
    `InvoiceNumber` longtext CHARACTER SET utf8mb4 NULL,
    `CustomerName` longtext CHARACTER SET utf8mb4 NULL,
    `Amount` decimal(18,2) NOT NULL,
    `CreatedOnDate` datetime(6) NULL,
    `MetadataContentObjs` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_OrderPayments` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `ResPartners` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `Type` longtext CHARACTER SET utf8mb4 NULL,
    `Code` longtext CHARACTER SET utf8mb4 NULL,
    `Name` longtext CHARACTER SET utf8mb4 NULL,
    `DisplayName` longtext CHARACTER SET utf8mb4 NULL,
    `PhoneNumber` longtext CHARACTER SET utf8mb4 NULL,
    `Email` longtext CHARACTER SET utf8mb4 NULL,
    `Street` longtext CHARACTER SET utf8mb4 NULL,
    `Street2` longtext CHARACTER SET utf8mb4 NULL,
    `ImageUrl` longtext CHARACTER SET utf8mb4 NULL,
    `Date` datetime(6) NULL,
    `CreatedOnDate` datetime(6) NULL,
    `UserId` char(36) COLLATE ascii_general_ci NULL,
    `CheckInStatus` int NOT NULL,
    `MetadataContentObjs` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_ResPartners` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `Sequences` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `Code` longtext CHARACTER SET utf8mb4 NULL,
    `CurrentValue` bigint NOT NULL,
    `Padding` int NOT NULL,
    CONSTRAINT `PK_Sequences` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `StockInventories` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `VoucherType` longtext CHARACTER SET utf8mb4 NULL,
    `Name` longtext CHARACTER SET utf8mb4 NULL,
    `VoucherDate` datetime(6) NULL,
    `LocationSrcName` longtext CHARACTER SET utf8mb4 NULL,
    `LocationDestName` longtext CHARACTER SET utf8mb4 NULL,
    `AccoungtingObjectName` longtext CHARACTER SET utf8mb4 NULL,
    `Origin` longtext CHARACTER SET utf8mb4 NULL,
    `StateObj` int NOT NULL,
    CONSTRAINT `PK_StockInventories` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `StockInventoryLines` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `StockInventoryId` char(36) COLLATE ascii_general_ci NOT NULL,
    `ObjectCode` longtext CHARACTER SET utf8mb4 NULL,
    `ObjectName` longtext CHARACTER SET utf8mb4 NULL,
    `PackageName` longtext CHARACTER SET utf8mb4 NULL,
    `Unit` longtext CHARACTER SET utf8mb4 NULL,
    `ProductQuantity` decimal(18,2) NOT NULL,
    `MetadataContentObjs` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_StockInventoryLines` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `StockMoves` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `ReferenceType` longtext CHARACTER SET utf8mb4 NULL,
    `Reference` longtext CHARACTER SET utf8mb4 NULL,
    `Date` datetime(6) NULL,
    `LocationDestName` longtext CHARACTER SET utf8mb4 NULL,
    `ObjectCode` longtext CHARACTER SET utf8mb4 NULL,
    `ObjectName` longtext CHARACTER SET utf8mb4 NULL,
    `ProductQty` decimal(18,2) NULL,
    `Unit` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_StockMoves` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `SysParams` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `Key` longtext CHARACTER SET utf8mb4 NULL,
    `Value` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_SysParams` PRIMARY KEY (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `OrderAddresses` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `OrderGroupId` char(36) COLLATE ascii_general_ci NOT NULL,
    `Line1` longtext CHARACTER SET utf8mb4 NULL,
    `DaytimePhoneNumber` longtext CHARACTER SET utf8mb4 NULL,
    `MetadataContentObjs` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_OrderAddresses` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_OrderAddresses_OrderGroups_OrderGroupId` FOREIGN KEY (`OrderGroupId`) REFERENCES `OrderGroups` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `OrderForms` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `OrderGroupId` char(36) COLLATE ascii_general_ci NOT NULL,
    `Name` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_OrderForms` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_OrderForms_OrderGroups_OrderGroupId` FOREIGN KEY (`OrderGroupId`) REFERENCES `OrderGroups` (`Id`) ON DELETE CASCADE
) CHARACTER SET=utf8mb4
;;

CREATE TABLE IF NOT EXISTS `OrderLineItems` (
    `Id` char(36) COLLATE ascii_general_ci NOT NULL,
    `ApplicationId` char(36) COLLATE ascii_general_ci NOT NULL,
    `OrderFormId` char(36) COLLATE ascii_general_ci NULL,
    `ItemId` longtext CHARACTER SET utf8mb4 NULL,
    `ItemName` longtext CHARACTER SET utf8mb4 NULL,
    `CustomerName` longtext CHARACTER SET utf8mb4 NULL,
    `Quantity` int NOT NULL,
    `OrderStatusObj` int NOT NULL,
    `Status` int NOT NULL,
    `CreatedOnDate` datetime(6) NULL,
    `MetadataContentObjs` longtext CHARACTER SET utf8mb4 NULL,
    CONSTRAINT `PK_OrderLineItems` PRIMARY KEY (`Id`),
    CONSTRAINT `FK_OrderLineItems_OrderForms_OrderFormId` FOREIGN KEY (`OrderFormId`) REFERENCES `OrderForms` (`Id`)
) CHARACTER SET=utf8mb4
;;

CREATE INDEX IF NOT EXISTS `IX_OrderAddresses_OrderGroupId` ON `OrderAddresses` (`OrderGroupId`)
;;

CREATE INDEX IF NOT EXISTS `IX_OrderForms_OrderGroupId` ON `OrderForms` (`OrderGroupId`)
;;

CREATE INDEX IF NOT EXISTS `IX_OrderLineItems_OrderFormId` ON `OrderLineItems` (`OrderFormId`)
;;

-- Nodes by ParentId, for the SQL Server query of CatalogingExportService
-- ("SELECT COUNT (*) FROM [VirtualFolders] WHERE ParentId=@ParentId").
CREATE OR REPLACE VIEW `VirtualFolders` AS SELECT * FROM `Nodes`
;;

-- ===================================================================================
-- STORED PROCEDURES, with the function and view they share: each a CREATE OR REPLACE ...
-- statement (procedures as ... BEGIN ... END), followed by a line holding only ";;".
-- ===================================================================================

-- How the statistics read the data (so that the stored procedures agree with one another):
-- * A loan is a line item of an order whose Type is "borrow" (or whose own metadata Type is
--   "borrow"); an item or order that is Cancelled, Refused or Cancel (OrderStatusEnum 9, 13, 14)
--   holds no loan, and Completed or Returned (8, 11) of the item or its order means returned.
--   Its borrow date is metadata NgayMuon of the line item, else of the order (a date, or a JSON
--   list of dates: the first), else the item's or the order's CreatedOnDate; its due date the
--   order's CustomTermEndDate.
-- * ItemId is the Code of a copy (node "variant") whose ParentId is its catalogue record (node
--   "filenet-record": MetadataContentObj 100a author, MetadataObj ArchiveTypeId archive type).
--   A loan's archive type is its line item's metadata ArchiveTypeId, else its record's; the name
--   comes from BaseCategories ("filenet-archive-type").
-- * The reader is the reader card (ResPartners "reader-card"/"user-card") whose Code is the order's
--   metadata SoThe (else the card of the user CustomerId), and the user (IdmUsers: GroupId,
--   GroupName) of that card, else CustomerId. A card's metadata DepartmentGroup (category
--   "department-group") is the department that DepartmentGroupId filters, ReaderCardTypeId its
--   card type, Gender (1, 0, 2) and Birthday the reader's; its issue date is its CreatedOnDate.
-- * A payment (OrderPayments) is a deposit when its metadata Type is "deposit", else a fine; its
--   date is its metadata NgayMuon, else its CreatedOnDate.
-- * Date ranges include both end days; a NULL parameter filters nothing.

-- Value of one field of a metadata list (JSON array of MetaField): property Part (FieldValues,
-- FieldValueTexts) of the first field named Name, or NULL.
CREATE OR REPLACE FUNCTION `LibraryMetaField`(Meta LONGTEXT, Name VARCHAR(100), Part VARCHAR(30))
RETURNS LONGTEXT CHARACTER SET utf8mb4 DETERMINISTIC
RETURN JSON_VALUE(Meta, REPLACE(JSON_UNQUOTE(JSON_SEARCH(Meta, 'one', Name, NULL, '$[*].FieldName')), '.FieldName', CONCAT('.', Part)))
;;

-- One row per loan, with its copy, record, archive type and reader.
CREATE OR REPLACE VIEW `LibraryLoans` AS
SELECT l.ApplicationId, l.OrderId, l.FormId, l.LineItemId, l.ItemId, COALESCE(r.Name, l.ItemName) AS Title,
       r.Id AS RecordId, l.BorrowDate, l.DueDate, l.Returned, l.CustomerName,
       COALESCE(LibraryMetaField(l.ItemMeta, 'tentacgia', 'FieldValues'), LibraryMetaField(r.MetadataContentObj, '100a', 'FieldValues'),
                LibraryMetaField(l.ItemMeta, '100a', 'FieldValues')) AS AuthorName,
       COALESCE(LibraryMetaField(l.ItemMeta, 'ArchiveTypeId', 'FieldValues'), LibraryMetaField(r.MetadataObj, 'ArchiveTypeId', 'FieldValues')) AS ArchiveTypeId,
       COALESCE(c.Name, LibraryMetaField(l.ItemMeta, 'ArchiveTypeId', 'FieldValueTexts'), LibraryMetaField(r.MetadataObj, 'ArchiveTypeId', 'FieldValueTexts')) AS ArchiveTypeName,
       p.Id AS CardId, COALESCE(l.SoThe, p.Code) AS SoThe, p.MetadataContentObjs AS CardMeta,
       LibraryMetaField(p.MetadataContentObjs, 'DepartmentGroup', 'FieldValues') AS DepartmentGroupId,
       u.Id AS UserId, COALESCE(u.Name, p.Name, l.CustomerName) AS ReaderName, u.GroupId, u.GroupName,
       COALESCE(p.Id, u.Id, l.CustomerId, l.CustomerName) AS ReaderKey
FROM (
    SELECT o.ApplicationId, o.Id AS OrderId, f.Id AS FormId, li.Id AS LineItemId, li.ItemId, li.ItemName,
           li.MetadataContentObjs AS ItemMeta, o.CustomerId, o.CustomerName, o.CustomTermEndDate AS DueDate,
           COALESCE(CAST(REPLACE(LEFT(TRIM(LEADING '["' FROM COALESCE(LibraryMetaField(li.MetadataContentObjs, 'NgayMuon', 'FieldValues'),
                        LibraryMetaField(o.MetadataContentObjs, 'NgayMuon', 'FieldValues'))), 19), 'T', ' ') AS DATETIME),
                    li.CreatedOnDate, o.CreatedOnDate) AS BorrowDate,
           li.OrderStatusObj IN (8, 11) OR o.StatusEnumObj IN (8, 11) AS Returned,
           COALESCE(LibraryMetaField(o.MetadataContentObjs, 'SoThe', 'FieldValueTexts'), LibraryMetaField(o.MetadataContentObjs, 'SoThe', 'FieldValues')) AS SoThe
    FROM OrderGroups o
    JOIN OrderForms f ON f.OrderGroupId = o.Id
    JOIN OrderLineItems li ON li.OrderFormId = f.Id
    WHERE (o.Type = 'borrow' OR LibraryMetaField(li.MetadataContentObjs, 'Type', 'FieldValues') = 'borrow')
      AND o.StatusEnumObj NOT IN (9, 13, 14) AND li.OrderStatusObj NOT IN (9, 13, 14)
) l
LEFT JOIN ResPartners p ON p.ApplicationId = l.ApplicationId AND p.Type IN ('reader-card', 'user-card')
    AND (p.Code = l.SoThe OR (l.SoThe IS NULL AND p.UserId = l.CustomerId))
LEFT JOIN IdmUsers u ON u.Id = COALESCE(p.UserId, l.CustomerId)
LEFT JOIN Nodes v ON v.ApplicationId = l.ApplicationId AND v.Type = 'variant' AND v.Code = l.ItemId
LEFT JOIN Nodes r ON r.Id = v.ParentId
LEFT JOIN BaseCategories c ON CONVERT(c.Id USING utf8mb4) = COALESCE(LibraryMetaField(l.ItemMeta, 'ArchiveTypeId', 'FieldValues'), LibraryMetaField(r.MetadataObj, 'ArchiveTypeId', 'FieldValues'))
;;

-- Borrowing rate of each record with copies: its loans in the period per copy, in percent, at
-- least Rate.
CREATE OR REPLACE PROCEDURE `BctkTiLeDatMuon`(IN FromDate DATETIME, IN ToDate DATETIME, IN Rate DECIMAL(18,2), IN ApplicationId CHAR(36))
BEGIN
    SELECT r.Code AS MaBienMuc, r.Name AS NhanDe, LibraryMetaField(r.MetadataContentObj, '100a', 'FieldValues') AS TacGia,
           COALESCE(c.Name, LibraryMetaField(r.MetadataObj, 'ArchiveTypeId', 'FieldValueTexts')) AS KieuTaiLieu,
           ROUND(100 * COALESCE(b.Loans, 0) / v.Copies, 2) AS TiLeDatMuon
    FROM Nodes r
    JOIN (SELECT n.ParentId, COUNT(*) AS Copies FROM Nodes n
          WHERE n.ApplicationId = ApplicationId AND n.Type = 'variant' GROUP BY n.ParentId) v ON v.ParentId = r.Id
    LEFT JOIN (SELECT l.RecordId, COUNT(*) AS Loans FROM LibraryLoans l
               WHERE l.ApplicationId = ApplicationId AND (FromDate IS NULL OR DATE(l.BorrowDate) >= DATE(FromDate))
                 AND (ToDate IS NULL OR DATE(l.BorrowDate) <= DATE(ToDate))
               GROUP BY l.RecordId) b ON b.RecordId = r.Id
    LEFT JOIN BaseCategories c ON CONVERT(c.Id USING utf8mb4) = LibraryMetaField(r.MetadataObj, 'ArchiveTypeId', 'FieldValues')
    WHERE r.ApplicationId = ApplicationId AND r.Type = 'filenet-record'
      AND (Rate IS NULL OR 100 * COALESCE(b.Loans, 0) / v.Copies >= Rate)
    ORDER BY 5 DESC, r.Code;
END
;;

-- Loans per title, most borrowed first.
CREATE OR REPLACE PROCEDURE `ThongKeSachMuonVaDocNhieuNhat`(IN ApplicationId CHAR(36), IN ArchiveTypeId CHAR(36))
BEGIN
    SELECT l.Title AS ItemName, l.ArchiveTypeName, COUNT(*) AS NumberOfBorrowings
    FROM LibraryLoans l
    WHERE l.ApplicationId = ApplicationId AND (ArchiveTypeId IS NULL OR l.ArchiveTypeId = ArchiveTypeId)
    GROUP BY COALESCE(l.RecordId, l.Title), l.Title, l.ArchiveTypeName
    ORDER BY 3 DESC, 1;
END
;;

-- Copies handed over per borrow day.
CREATE OR REPLACE PROCEDURE `ThongKeSoGiaoNhanHoSoTaiLieu`(IN ApplicationId CHAR(36), IN BorrowDateFrom DATETIME, IN BorrowDateTo DATETIME, IN DepartmentGroupId CHAR(36))
BEGIN
    SELECT DATE(l.BorrowDate) AS BorrowDate, COUNT(*) AS Quantity
    FROM LibraryLoans l
    WHERE l.ApplicationId = ApplicationId
      AND (BorrowDateFrom IS NULL OR DATE(l.BorrowDate) >= DATE(BorrowDateFrom))
      AND (BorrowDateTo IS NULL OR DATE(l.BorrowDate) <= DATE(BorrowDateTo))
      AND (DepartmentGroupId IS NULL OR l.DepartmentGroupId = DepartmentGroupId)
    GROUP BY DATE(l.BorrowDate)
    ORDER BY 1;
END
;;

-- Copies still on loan (borrowed in the period, not returned) per title.
CREATE OR REPLACE PROCEDURE `ThongKeTongSoDKCBDangChoMuon`(IN ApplicationId CHAR(36), IN BorrowDateFrom DATETIME, IN BorrowDateTo DATETIME)
BEGIN
    SELECT l.Title AS ItemName, COUNT(*) AS Quantity
    FROM LibraryLoans l
    WHERE l.ApplicationId = ApplicationId AND NOT l.Returned
      AND (BorrowDateFrom IS NULL OR DATE(l.BorrowDate) >= DATE(BorrowDateFrom))
      AND (BorrowDateTo IS NULL OR DATE(l.BorrowDate) <= DATE(BorrowDateTo))
    GROUP BY COALESCE(l.RecordId, l.Title), l.Title
    ORDER BY 2 DESC, 1;
END
;;

-- Loans per copy, most circulated first.
CREATE OR REPLACE PROCEDURE `BaoCaoDanhSachTaiLieuLuuThongNhieuNhat`(IN ApplicationId CHAR(36))
BEGIN
    SELECT l.ItemId, MAX(l.Title) AS ItemName, MAX(l.ArchiveTypeName) AS ArchiveTypeName, MAX(l.AuthorName) AS AuthorName, COUNT(*) AS Quantity
    FROM LibraryLoans l
    WHERE l.ApplicationId = ApplicationId
    GROUP BY l.ItemId
    ORDER BY 5 DESC, 1;
END
;;

-- One row per loan with its reader, ordered by reader group and reader.
CREATE OR REPLACE PROCEDURE `BaoCaoSoMuonTheoKieuBanDoc`(IN ApplicationId CHAR(36), IN BorrowDateFrom DATETIME, IN BorrowDateTo DATETIME, IN GroupId CHAR(36), IN UserId CHAR(36))
BEGIN
    SELECT l.SoThe, l.UserId, l.ReaderName AS UserName,
           CASE WHEN LibraryMetaField(l.CardMeta, 'Gender', 'FieldValues') REGEXP '^[0-9]+$'
                THEN CAST(LibraryMetaField(l.CardMeta, 'Gender', 'FieldValues') AS SIGNED) END AS Gender,
           CAST(REPLACE(LEFT(LibraryMetaField(l.CardMeta, 'Birthday', 'FieldValues'), 19), 'T', ' ') AS DATETIME) AS Birthdate,
           l.GroupId, l.GroupName, l.ItemId, l.Title AS ItemName, l.AuthorName, l.BorrowDate, l.DueDate AS PaymentTerm
    FROM LibraryLoans l
    WHERE l.ApplicationId = ApplicationId
      AND (BorrowDateFrom IS NULL OR DATE(l.BorrowDate) >= DATE(BorrowDateFrom))
      AND (BorrowDateTo IS NULL OR DATE(l.BorrowDate) <= DATE(BorrowDateTo))
      AND (GroupId IS NULL OR l.GroupId = GroupId)
      AND (UserId IS NULL OR l.UserId = UserId)
    ORDER BY l.GroupName, l.ReaderName, l.ReaderKey, l.BorrowDate, l.ItemId;
END
;;

-- One row per reader card issued in the period.
CREATE OR REPLACE PROCEDURE `BctkTheBanDoc`(IN FromDate DATETIME, IN ToDate DATETIME, IN DepartmentGroupId CHAR(36), IN ApplicationId CHAR(36))
BEGIN
    SELECT p.CreatedOnDate AS KyGiaoNhan, 1 AS SoDocGia
    FROM ResPartners p
    WHERE p.ApplicationId = ApplicationId AND p.Type IN ('reader-card', 'user-card') AND p.CreatedOnDate IS NOT NULL
      AND (FromDate IS NULL OR DATE(p.CreatedOnDate) >= DATE(FromDate))
      AND (ToDate IS NULL OR DATE(p.CreatedOnDate) <= DATE(ToDate))
      AND (DepartmentGroupId IS NULL OR LibraryMetaField(p.MetadataContentObjs, 'DepartmentGroup', 'FieldValues') = DepartmentGroupId)
    ORDER BY p.CreatedOnDate;
END
;;

-- Deposits and fines per day and reader.
CREATE OR REPLACE PROCEDURE `BctkTienCocPhat`(IN FromDate DATETIME, IN ToDate DATETIME, IN DepartmentGroupId CHAR(36), IN ArchiveTypeId CHAR(36), IN ApplicationId CHAR(36))
BEGIN
    SELECT DATE(t.NgayMuon) AS NgayMuon, t.TenDocGia,
           SUM(CASE WHEN t.Kind = 'deposit' THEN t.Amount ELSE 0 END) AS TienCoc,
           SUM(CASE WHEN t.Kind = 'deposit' THEN 0 ELSE t.Amount END) AS TienPhat
    FROM (
        SELECT pm.Id, pm.OrderFormId, pm.Amount, COALESCE(pm.CustomerName, o.CustomerName) AS TenDocGia,
               LibraryMetaField(pm.MetadataContentObjs, 'Type', 'FieldValues') AS Kind,
               LibraryMetaField(pm.MetadataContentObjs, 'ArchiveTypeId', 'FieldValues') AS ArchiveTypeId,
               COALESCE(CAST(REPLACE(LEFT(LibraryMetaField(pm.MetadataContentObjs, 'NgayMuon', 'FieldValues'), 19), 'T', ' ') AS DATETIME), pm.CreatedOnDate) AS NgayMuon,
               COALESCE(LibraryMetaField(pm.MetadataContentObjs, 'SoThe', 'FieldValues'), LibraryMetaField(o.MetadataContentObjs, 'SoThe', 'FieldValueTexts'),
                        LibraryMetaField(o.MetadataContentObjs, 'SoThe', 'FieldValues')) AS SoThe
        FROM OrderPayments pm
        LEFT JOIN OrderForms f ON f.Id = pm.OrderFormId
        LEFT JOIN OrderGroups o ON o.Id = f.OrderGroupId
        WHERE pm.ApplicationId = ApplicationId
    ) t
    LEFT JOIN ResPartners p ON p.ApplicationId = ApplicationId AND p.Type IN ('reader-card', 'user-card') AND p.Code = t.SoThe
    WHERE (FromDate IS NULL OR DATE(t.NgayMuon) >= DATE(FromDate))
      AND (ToDate IS NULL OR DATE(t.NgayMuon) <= DATE(ToDate))
      AND (DepartmentGroupId IS NULL OR LibraryMetaField(p.MetadataContentObjs, 'DepartmentGroup', 'FieldValues') = DepartmentGroupId)
      AND (ArchiveTypeId IS NULL OR t.ArchiveTypeId = ArchiveTypeId
           OR t.OrderFormId IN (SELECT l.FormId FROM LibraryLoans l WHERE l.ArchiveTypeId = ArchiveTypeId))
    GROUP BY DATE(t.NgayMuon), t.TenDocGia
    ORDER BY 1, 2;
END
;;

-- Reader cards issued in the period per card type.
CREATE OR REPLACE PROCEDURE `BctkLoaiThe`(IN FromDate DATETIME, IN ToDate DATETIME, IN ReaderCardTypeId CHAR(36), IN DepartmentGroupId CHAR(36), IN ApplicationId CHAR(36))
BEGIN
    SELECT COALESCE(c.Name, t.TypeName) AS LoaiThe, COUNT(*) AS SoLuongThe
    FROM (
        SELECT p.CreatedOnDate,
               LibraryMetaField(p.MetadataContentObjs, 'ReaderCardTypeId', 'FieldValues') AS TypeId,
               LibraryMetaField(p.MetadataContentObjs, 'ReaderCardTypeId', 'FieldValueTexts') AS TypeName,
               LibraryMetaField(p.MetadataContentObjs, 'DepartmentGroup', 'FieldValues') AS DepartmentId
        FROM ResPartners p
        WHERE p.ApplicationId = ApplicationId AND p.Type IN ('reader-card', 'user-card')
    ) t
    LEFT JOIN BaseCategories c ON CONVERT(c.Id USING utf8mb4) = t.TypeId
    WHERE (FromDate IS NULL OR DATE(t.CreatedOnDate) >= DATE(FromDate))
      AND (ToDate IS NULL OR DATE(t.CreatedOnDate) <= DATE(ToDate))
      AND (ReaderCardTypeId IS NULL OR t.TypeId = ReaderCardTypeId)
      AND (DepartmentGroupId IS NULL OR t.DepartmentId = DepartmentGroupId)
    GROUP BY t.TypeId, COALESCE(c.Name, t.TypeName)
    ORDER BY 2 DESC, 1;
END
;;

-- Reader cards with no loan.
CREATE OR REPLACE PROCEDURE `BctkBanDocKhongLuuThong`(IN ApplicationId CHAR(36))
BEGIN
    SELECT p.Code AS SoThe, p.Name AS TenDocGia
    FROM ResPartners p
    WHERE p.ApplicationId = ApplicationId AND p.Type IN ('reader-card', 'user-card')
      AND p.Id NOT IN (SELECT l.CardId FROM LibraryLoans l WHERE l.ApplicationId = ApplicationId AND l.CardId IS NOT NULL)
    ORDER BY p.Code;
END
;;

-- Borrow orders per reader, most first.
CREATE OR REPLACE PROCEDURE `BctkGhiMuon`(IN ApplicationId CHAR(36))
BEGIN
    SELECT MAX(l.ReaderName) AS TenDocGia, COUNT(DISTINCT l.OrderId) AS SoLanGhiMuon
    FROM LibraryLoans l
    WHERE l.ApplicationId = ApplicationId
    GROUP BY l.ReaderKey
    ORDER BY 2 DESC, 1;
END
;;

-- Readers served in the period per archive type.
CREATE OR REPLACE PROCEDURE `BctkTinhHinhPhucVu`(IN ApplicationId CHAR(36), IN FromDate DATETIME, IN ToDate DATETIME, IN CategoryTypeId CHAR(36), IN DepartmentGroupId CHAR(36))
BEGIN
    SELECT l.ArchiveTypeName AS LoaiTaiLieu, COUNT(DISTINCT l.ReaderKey) AS SoLuongDocGia
    FROM LibraryLoans l
    WHERE l.ApplicationId = ApplicationId
      AND (FromDate IS NULL OR DATE(l.BorrowDate) >= DATE(FromDate))
      AND (ToDate IS NULL OR DATE(l.BorrowDate) <= DATE(ToDate))
      AND (CategoryTypeId IS NULL OR l.ArchiveTypeId = CategoryTypeId)
      AND (DepartmentGroupId IS NULL OR l.DepartmentGroupId = DepartmentGroupId)
    GROUP BY l.ArchiveTypeId, l.ArchiveTypeName
    ORDER BY 2 DESC, 1;
END
;;

-- Copies borrowed per reader, archive type and day.
CREATE OR REPLACE PROCEDURE `BctkSuDungTaiLieu`(IN ApplicationId CHAR(36), IN FromDate DATETIME, IN ToDate DATETIME, IN CategoryTypeId CHAR(36), IN DepartmentGroupId CHAR(36))
BEGIN
    SELECT MAX(l.ReaderName) AS DocGia, l.ArchiveTypeName AS LoaiTaiLieu, DATE(l.BorrowDate) AS NgayMuon, COUNT(*) AS SoLuongTaiLieu
    FROM LibraryLoans l
    WHERE l.ApplicationId = ApplicationId
      AND (FromDate IS NULL OR DATE(l.BorrowDate) >= DATE(FromDate))
      AND (ToDate IS NULL OR DATE(l.BorrowDate) <= DATE(ToDate))
      AND (CategoryTypeId IS NULL OR l.ArchiveTypeId = CategoryTypeId)
      AND (DepartmentGroupId IS NULL OR l.DepartmentGroupId = DepartmentGroupId)
    GROUP BY DATE(l.BorrowDate), l.ReaderKey, l.ArchiveTypeId, l.ArchiveTypeName
    ORDER BY 3, 1, 2;
END
;;

-- Catalogue records none of whose copies was ever borrowed.
CREATE OR REPLACE PROCEDURE `BctkTaiLieuKhongLuuThong`(IN ApplicationId CHAR(36))
BEGIN
    SELECT r.Code AS MaTaiLieu, COALESCE(c.Name, LibraryMetaField(r.MetadataObj, 'ArchiveTypeId', 'FieldValueTexts')) AS LoaiTaiLieu, r.Name AS TenTaiLieu
    FROM Nodes r
    LEFT JOIN BaseCategories c ON CONVERT(c.Id USING utf8mb4) = LibraryMetaField(r.MetadataObj, 'ArchiveTypeId', 'FieldValues')
    WHERE r.ApplicationId = ApplicationId AND r.Type = 'filenet-record'
      AND r.Id NOT IN (SELECT l.RecordId FROM LibraryLoans l WHERE l.ApplicationId = ApplicationId AND l.RecordId IS NOT NULL)
    ORDER BY r.Code;
END
;;

-- Register of copies entered in the period: one row per copy and field (100a, 260a, 260b, 260c,
-- the copy's own value else its record's), FieldValuesChild the copy's price (020c).
CREATE OR REPLACE PROCEDURE `BctkSoTheoDoiCaBiet`(IN ApplicationId CHAR(36), IN FromDate DATETIME, IN ToDate DATETIME)
BEGIN
    SELECT v.Id, v.Code, COALESCE(r.Name, v.Name) AS Name, v.CreatedOnDate, fld.FieldName,
           COALESCE(LibraryMetaField(v.MetadataContentObj, fld.FieldName, 'FieldValues'), LibraryMetaField(r.MetadataContentObj, fld.FieldName, 'FieldValues')) AS FieldValues,
           COALESCE(LibraryMetaField(v.MetadataContentObj, '020c', 'FieldValues'), LibraryMetaField(v.MetadataObj, '020c', 'FieldValues'),
                    LibraryMetaField(r.MetadataContentObj, '020c', 'FieldValues')) AS FieldValuesChild
    FROM Nodes v
    LEFT JOIN Nodes r ON r.Id = v.ParentId
    CROSS JOIN (SELECT '100a' AS FieldName UNION ALL SELECT '260a' UNION ALL SELECT '260b' UNION ALL SELECT '260c') fld
    WHERE v.ApplicationId = ApplicationId AND v.Type = 'variant' AND v.CreatedOnDate IS NOT NULL
      AND (FromDate IS NULL OR DATE(v.CreatedOnDate) >= DATE(FromDate))
      AND (ToDate IS NULL OR DATE(v.CreatedOnDate) <= DATE(ToDate))
    ORDER BY v.CreatedOnDate, v.Code, fld.FieldName;
END
;;
