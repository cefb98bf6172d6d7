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
-- STORED PROCEDURES (gaps.md section 10b) go below this line, each followed by a line
-- holding only ";;". Write them as CREATE OR REPLACE PROCEDURE ... BEGIN ... END
-- ===================================================================================
