-- EQQuery (MySQL / MariaDB) seed rows: control row, look-up lists, roles, the default password setting,
-- the default administrator (admin / QuickQuery@123, the PasswordDefault below) and the demo database with one saved query.
-- pQQSetUpClientData (run by the installer afterwards) sets the server name and the saved-objects folder.

-- MySql.Data (the installer's client) fails on statements that leave notes (DROP ... IF EXISTS of a missing object):
SET SESSION sql_notes = 0;
USE `EQQuery`;

INSERT INTO `tqqcontrol` (`ControlId`, `IsDefault`, `SourceServerName`, `SourceSchema`, `SourceDatabase`,
    `SavedSQLObjectsFolderPath`, `LargeQueryResultThreshhold`, `ParameterListTypeLimit`, `DateCreated`, `DateLastChanged`,
    `ExpireTime`, `CreatedBy`, `ChangedBy`, `InstalledBuildLevel`, `LimitRowExcelPerSheet`)
VALUES (1, 1, 'localhost:3306', 'EQQDemo', 'EQQDemo', 'EQQControl/SavedSQLObjects', 10000, 100, now(), now(),
    60, 'Installer', 'Installer', '2023-1.0-0', 1000000);

-- Status ids: 1 In Process, 2 All Saved, 3 Generated, 4 Active, 5 Inactive, 6 Void ((int)Constants.Status must match).
INSERT INTO `tqqstatus` (`StatusId`, `StatusDescription`) VALUES
(1, 'In Process'), (2, 'All Saved'), (3, 'Generated'), (4, 'Active'), (5, 'Inactive'), (6, 'Void');

INSERT INTO `tqqtypequery` (`QuickQueryTypeKey`, `QuickQueryType`, `IsActive`) VALUES
(1, 'Who or What', 1), (2, 'Data Audit', 1);

INSERT INTO `tqqtypesql` (`SQLTypeKey`, `SQLType`) VALUES (1, 'Recordset'), (2, 'Scalar'), (3, 'NonQuery');

INSERT INTO `tqqjointype` (`JoinTypeId`, `JoinTypeDescription`) VALUES
(1, 'INNER JOIN'), (2, 'LEFT JOIN'), (3, 'RIGHT JOIN'), (4, 'FULL JOIN');

-- ConditionTypeDesc holds the Constants.ConditionType member name; Label is what the UI shows.
INSERT INTO `tqqconditiontype` (`ConditionTypeId`, `ConditionTypeDesc`, `Label`) VALUES
(1, 'Output', 'Output'),
(2, 'IsEqualTo', 'Is Equal To'),
(3, 'IsNotEqualTo', 'Is Not Equal To'),
(4, 'IsLessThan', 'Is Less Than'),
(5, 'IsLessThanOrEqualTo', 'Is Less Than Or Equal To'),
(6, 'IsGreaterThan', 'Is Greater Than'),
(7, 'IsGreaterThanOrEqualTo', 'Is Greater Than Or Equal To'),
(8, 'FromToRange', 'From To Range'),
(9, 'BeginsWith', 'Begins With'),
(10, 'DoesNotBeginWith', 'Does Not Begin With'),
(11, 'Contains', 'Contains'),
(12, 'DoesNotContain', 'Does Not Contain'),
(13, 'EndsWith', 'Ends With'),
(14, 'DoesNotEndWith', 'Does Not End With'),
(15, 'ListInclude', 'List Include'),
(16, 'ListExclude', 'List Exclude'),
(17, 'IsNullOrNotNull', 'Is Null Or Not Null');

INSERT INTO `tqqsqldatatype` (`DataTypeId`, `DataType`, `Category`, `ExcelOK`) VALUES
(1, 'tinyint', 'Numeric', 1),
(2, 'smallint', 'Numeric', 1),
(3, 'int', 'Numeric', 1),
(4, 'bigint', 'Numeric', 1),
(5, 'decimal', 'Numeric', 1),
(6, 'float', 'Numeric', 1),
(7, 'double', 'Numeric', 1),
(8, 'varchar', 'String', 1),
(9, 'char', 'String', 1),
(10, 'text', 'String', 1),
(11, 'longtext', 'String', 1),
(12, 'date', 'Date', 1),
(13, 'datetime', 'Date', 1),
(14, 'timestamp', 'Date', 1),
(15, 'time', 'Date', 1),
(16, 'bit', 'Boolean', 1),
(17, 'json', 'String', 0),
(18, 'blob', 'Binary', 0),
(19, 'longblob', 'Binary', 0);

-- Which conditions fit which data category: outputs, equality, lists and null checks fit all;
-- ranges and comparisons fit numbers and dates; text matching fits strings.
INSERT INTO `tqqconditiondatatype` (`DataTypeId`, `ConditionTypeId`)
SELECT d.`DataTypeId`, c.`ConditionTypeId`
FROM `tqqsqldatatype` d CROSS JOIN `tqqconditiontype` c
WHERE d.`Category` <> 'Binary'
  AND (c.`ConditionTypeDesc` IN ('Output', 'IsEqualTo', 'IsNotEqualTo', 'ListInclude', 'ListExclude', 'IsNullOrNotNull')
       OR (d.`Category` IN ('Numeric', 'Date') AND c.`ConditionTypeDesc` IN ('IsLessThan', 'IsLessThanOrEqualTo', 'IsGreaterThan', 'IsGreaterThanOrEqualTo', 'FromToRange'))
       OR (d.`Category` = 'String' AND c.`ConditionTypeDesc` IN ('BeginsWith', 'DoesNotBeginWith', 'Contains', 'DoesNotContain', 'EndsWith', 'DoesNotEndWith')))
ORDER BY d.`DataTypeId`, c.`ConditionTypeId`;

INSERT INTO `tqqnonexceldatatype` (`NonExportableDataType`) VALUES ('blob'), ('longblob'), ('binary'), ('varbinary'), ('json');

INSERT INTO `tqqpermission` (`PermissionId`, `Permission`) VALUES (1, 'View'), (2, 'Use');

INSERT INTO `tqqdefaultpasswordsetting` (`Id`, `PasswordDefault`, `RequireLength`, `RequireDigit`,
    `RequireNonLetterOrDigit`, `RequireLowercase`, `RequireUppercase`, `PasswordEffectiveDays`, `ApplyPasswordExpiration`)
VALUES (1, 'QuickQuery@123', 8, 1, 1, 1, 1, 90, 0);

-- Roles and their templates. Role levels: 0 none, 1 View, 2 Use (Constants.EQQPermissionLevel).
INSERT INTO `tqqaspnetroles` (`Id`, `Name`) VALUES
('31e4fb73-b402-4bab-a2f3-549498ed4421', 'Administrator'),
('5745e707-867b-403f-afa1-e556b6cccf51', 'Query Manager'),
('8703563a-6e3b-4619-ac78-24b20ce7564b', 'Query User');

INSERT INTO `tqqaspnetuserroletemplates` (`RoleID`, `UseQQ`, `ManageQQ`, `ManageView`, `SettingsAdmin`,
    `SecurityAdmin`, `UpdateAppData`, `ManageFunction`) VALUES
('31e4fb73-b402-4bab-a2f3-549498ed4421', 2, 2, 2, 2, 2, 2, 2),
('5745e707-867b-403f-afa1-e556b6cccf51', 2, 2, 2, 1, 0, 2, 2),
('8703563a-6e3b-4619-ac78-24b20ce7564b', 2, 1, 1, 0, 0, 0, 1);

-- The demo database (DatabaseId 1); pQQSetUpClientData sets its ServerInstance to the installed server.
INSERT INTO `tqqdatabase` (`DatabaseId`, `ServerInstance`, `Database`, `Schema`, `IsActive`)
VALUES (1, 'localhost:3306', 'EQQDemo', 'EQQDemo', 1);

INSERT INTO `tqqtypequerybydatabase` (`DatabaseId`, `QuickQueryTypeKey`) VALUES (1, 1), (1, 2);

-- Default administrator. PasswordHash: ASP.NET Identity v2 format (base64 of 0x00 + 16-byte salt +
-- 32-byte PBKDF2-HMAC-SHA1 subkey, 1000 iterations) of 'QuickQuery@123'.
INSERT INTO `tqqaspnetusers` (`Id`, `OwnName`, `Email`, `EmailConfirmed`, `PasswordHash`, `SecurityStamp`,
    `PhoneNumber`, `PhoneNumberConfirmed`, `TwoFactorEnabled`, `LockoutEndDateUtc`, `LockoutEnabled`,
    `AccessFailedCount`, `UserName`, `TokenEmailConfirmed`, `DatabaseId`, `DefaultPassword`, `OTPCode`, `OTPCreatedDate`)
VALUES ('1c137bf7-9bc8-45f3-958a-33847f6b8c3b', 'Administrator', 'admin@eqq.local', 1,
    'AFo8nh97LUpsjg8aO1x9ni80T6TMbt5blXknhX566UQBcrQCBjiUQiLFiXQf4yd+4A==', '1537e503-c59c-400b-8905-ce7a1f7fd212',
    NULL, 0, 0, NULL, 0, 0, 'admin', NULL, 1, 1, NULL, NULL);

INSERT INTO `tqqaspnetuserroles` (`UserId`, `RoleId`, `UseQQ`, `ManageQQ`, `ManageView`, `SettingsAdmin`,
    `SecurityAdmin`, `UpdateAppData`, `ManageFunction`)
VALUES ('1c137bf7-9bc8-45f3-958a-33847f6b8c3b', '31e4fb73-b402-4bab-a2f3-549498ed4421', 2, 2, 2, 2, 2, 2, 2);

INSERT INTO `tqquserdatabase` (`UserDatabaseId`, `DatabaseId`, `UserId`)
VALUES (1, 1, '1c137bf7-9bc8-45f3-958a-33847f6b8c3b');

-- PasswordEffectiveDays -1: the password does not expire.
INSERT INTO `tqqsecurityoption` (`Id`, `AspNetUserId`, `IsPasswordExpired`, `PasswordEffectiveDays`, `CreatedDate`,
    `LastModifiedDate`, `RequiredLength`, `RequireDigit`, `RequireLowerCase`, `RequireUpperCase`,
    `RequireNonLetterOrDigit`, `RequestChangePassword`, `PasswordCreatedDate`)
VALUES (1, '1c137bf7-9bc8-45f3-958a-33847f6b8c3b', 0, -1, now(), now(), 8, 1, 1, 1, 1, 0, now());

-- One saved view and one saved query on the demo database (objects created in 2. EQQuery_Procedures.sql).
INSERT INTO `tqqsqlview` (`SQLViewId`, `SQLName`, `ViewName`, `SourceServerName`, `SQLCatalog`, `SQLSchema`,
    `SQLComment`, `SQLTip`, `AppId`, `FnId`, `StatusId`, `CreatedBy`, `DateCreated`, `ChangedBy`, `DateLastChanged`,
    `ViewContent`, `SourceDatabaseIDs`, `DropStatement`, `CreateSegment`, `IsCreatedView`, `IncludeViews`, `IsUnionAll`)
VALUES (1, 'vQQ_Customer_Orders_EQQDemo', 'Customer Orders', 'localhost:3306', 'EQQDemo', 'EQQDemo',
    'Orders with their customer and product', 'Customer orders', 0, NULL, 4, 'admin', now(), 'admin', now(),
    'SELECT o.order_id, o.order_date, c.customer_name, c.country, p.product_name, p.category, o.quantity, o.total_amount FROM EQQDemo.orders o JOIN EQQDemo.customers c ON c.customer_id = o.customer_id JOIN EQQDemo.products p ON p.product_id = o.product_id',
    '1', 'DROP VIEW IF EXISTS vQQ_Customer_Orders_EQQDemo;', 'CREATE OR REPLACE VIEW vQQ_Customer_Orders_EQQDemo AS ',
    1, 0, 0);

INSERT INTO `tqqsqlexec` (`SQLExecId`, `SQLName`, `ProcName`, `SourceServerName`, `SQLCatalog`, `SQLSchema`,
    `FromObjectName`, `SQLComment`, `SQLTip`, `QuickQueryTypeKey`, `SQLTypeKey`, `AppId`, `FnId`, `StatusId`,
    `CreatedBy`, `DateCreated`, `ChangedBy`, `DateLastChanged`, `HasGrouping`, `DropStatement`, `CreateSegment`,
    `ParameterSegment`, `AsBeginInitializeSegment`, `ProcessParams`, `SelectStatement`, `StaticWhere`, `DynamicWhere`,
    `SortBy`, `ProcEnd`, `Epilogue`, `HasPivot`, `TwoLevelExport`, `CollectionId`, `ExcelTemplateToUse`,
    `WorksheetToPopulate`, `FirstDataColumn`)
VALUES (1, 'Customer Orders', 'pQQ_Customer_Orders_EQQDemo', 'localhost:3306', 'EQQDemo', 'EQQDemo',
    'vQQ_Customer_Orders_EQQDemo', 'All demo orders with customer and product', 'Customer orders', 1, 1, 0, NULL, 4,
    'admin', now(), 'admin', now(), 0,
    'DROP PROCEDURE IF EXISTS pQQ_Customer_Orders_EQQDemo;', 'CREATE PROCEDURE pQQ_Customer_Orders_EQQDemo',
    'IN RowIndex VARCHAR(20), IN RowSize VARCHAR(20)', NULL, NULL,
    'SELECT order_id, order_date, customer_name, country, product_name, category, quantity, total_amount FROM vQQ_Customer_Orders_EQQDemo',
    NULL, NULL, 'order_id ASC', NULL, NULL, 0, 0, NULL, NULL, NULL, NULL);

INSERT INTO `tqqsqlcreatorcolumn` (`SQLExecId`, `SeqNo`, `ExcelColumn`, `ColumnName`, `NewColumnName`,
    `GroupingOption`, `ISDataType`, `ISMaxChar`, `DisplayOnOutput`, `CreatedBy`, `DateCreated`, `ChangedBy`,
    `DateLastChanged`, `Expression`, `NewColumnDataType`, `CIROption`, `FunctionId`, `HasFunction`) VALUES
(1, 1, 'A', 'order_id', NULL, 'NONE', 'int', NULL, 1, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, 0),
(1, 2, 'B', 'order_date', NULL, 'NONE', 'date', NULL, 1, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, 0),
(1, 3, 'C', 'customer_name', NULL, 'NONE', 'varchar', 100, 1, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, 0),
(1, 4, 'D', 'country', NULL, 'NONE', 'varchar', 60, 1, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, 0),
(1, 5, 'E', 'product_name', NULL, 'NONE', 'varchar', 100, 1, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, 0),
(1, 6, 'F', 'category', NULL, 'NONE', 'varchar', 60, 1, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, 0),
(1, 7, 'G', 'quantity', NULL, 'NONE', 'int', NULL, 1, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, 0),
(1, 8, 'H', 'total_amount', NULL, 'NONE', 'decimal', NULL, 1, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, 0);

INSERT INTO `tqqsqlcreatorsortby` (`SQLExecId`, `CreatorSeq`, `ColumnName`, `SortType`, `CreatedBy`,
    `DateCreated`, `ChangedBy`, `DateLastChanged`)
VALUES (1, 1, 'order_id', 'ASC', 'admin', now(), 'admin', now());
