-- EQQuery (MySQL / MariaDB): the EQQ system database. The installer runs this file as the server administrator
-- on a connection to database "sys".
-- One table per entity of WelveRio's MySQLEQQueryEntities (names as its [Table] attributes / OnModelCreating map them,
-- columns from the entity properties, keys and relations as OnModelCreating and [ForeignKey] map them).
-- The ASP.NET Identity entities (Models/ModelContexts/Identity) share tqqaspnetusers/roles/userroles/userclaims/userlogins.
-- tQQAuditLog's UserId/DatabaseId get no foreign key: audit rows outlive deleted users (DeleteUser logs after deleting).

-- MySql.Data (the installer's client) fails on statements that leave notes (DROP ... IF EXISTS of a missing object):
SET SESSION sql_notes = 0;
DROP DATABASE IF EXISTS `EQQuery`;
CREATE DATABASE `EQQuery` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE `EQQuery`;

CREATE TABLE `tqqaspnetroles` (
    `Id` varchar(128) NOT NULL,
    `Name` varchar(256),
    PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqdatabase` (
    `DatabaseId` int NOT NULL AUTO_INCREMENT,
    `ServerInstance` longtext,
    `Database` longtext,
    `Schema` longtext,
    `IsActive` tinyint(1) NOT NULL,
    PRIMARY KEY (`DatabaseId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqaspnetusers` (
    `Id` varchar(128) NOT NULL,
    `OwnName` longtext,
    `Email` varchar(256),
    `EmailConfirmed` tinyint(1) NOT NULL,
    `PasswordHash` longtext,
    `SecurityStamp` longtext,
    `PhoneNumber` longtext,
    `PhoneNumberConfirmed` tinyint(1) NOT NULL,
    `TwoFactorEnabled` tinyint(1) NOT NULL,
    `LockoutEndDateUtc` datetime,
    `LockoutEnabled` tinyint(1) NOT NULL,
    `AccessFailedCount` int NOT NULL,
    `UserName` varchar(256),
    `TokenEmailConfirmed` longtext,
    `DatabaseId` int,
    `DefaultPassword` tinyint(1),
    `OTPCode` longtext,
    `OTPCreatedDate` datetime,
    PRIMARY KEY (`Id`),
    CONSTRAINT `FK_tqqaspnetusers_DatabaseId` FOREIGN KEY (`DatabaseId`) REFERENCES `tqqdatabase` (`DatabaseId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqaspnetuserclaims` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `UserId` varchar(128) NOT NULL,
    `ClaimType` longtext,
    `ClaimValue` longtext,
    PRIMARY KEY (`Id`),
    CONSTRAINT `FK_tqqaspnetuserclaims_UserId` FOREIGN KEY (`UserId`) REFERENCES `tqqaspnetusers` (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqaspnetuserlogins` (
    `LoginProvider` varchar(128) NOT NULL,
    `ProviderKey` varchar(128) NOT NULL,
    `UserId` varchar(128) NOT NULL,
    PRIMARY KEY (`LoginProvider`, `ProviderKey`, `UserId`),
    CONSTRAINT `FK_tqqaspnetuserlogins_UserId` FOREIGN KEY (`UserId`) REFERENCES `tqqaspnetusers` (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqaspnetuserroles` (
    `UserId` varchar(128) NOT NULL,
    `RoleId` varchar(128) NOT NULL,
    `UseQQ` tinyint unsigned NOT NULL,
    `ManageQQ` tinyint unsigned NOT NULL,
    `ManageView` tinyint unsigned NOT NULL,
    `SettingsAdmin` tinyint unsigned NOT NULL,
    `SecurityAdmin` tinyint unsigned NOT NULL,
    `UpdateAppData` tinyint unsigned NOT NULL,
    `ManageFunction` tinyint unsigned NOT NULL,
    PRIMARY KEY (`UserId`, `RoleId`),
    CONSTRAINT `FK_tqqaspnetuserroles_RoleId` FOREIGN KEY (`RoleId`) REFERENCES `tqqaspnetroles` (`Id`),
    CONSTRAINT `FK_tqqaspnetuserroles_UserId` FOREIGN KEY (`UserId`) REFERENCES `tqqaspnetusers` (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqaspnetuserroletemplates` (
    `RoleID` varchar(128) NOT NULL,
    `UseQQ` tinyint unsigned NOT NULL,
    `ManageQQ` tinyint unsigned NOT NULL,
    `ManageView` tinyint unsigned NOT NULL,
    `SettingsAdmin` tinyint unsigned NOT NULL,
    `SecurityAdmin` tinyint unsigned NOT NULL,
    `UpdateAppData` tinyint unsigned NOT NULL,
    `ManageFunction` tinyint unsigned NOT NULL,
    PRIMARY KEY (`RoleID`),
    CONSTRAINT `FK_tqqaspnetuserroletemplates_RoleID` FOREIGN KEY (`RoleID`) REFERENCES `tqqaspnetroles` (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqauditlog` (
    `AuditId` bigint NOT NULL AUTO_INCREMENT,
    `UserId` varchar(128),
    `Action` varchar(100) NOT NULL,
    `EntityType` varchar(50) NOT NULL,
    `EntityId` varchar(1000),
    `Details` longtext,
    `IPAddress` varchar(45),
    `UserAgent` varchar(500),
    `DatabaseId` int,
    `Timestamp` datetime NOT NULL DEFAULT CURRENT_TIMESTAMP,
    `SessionId` varchar(128),
    PRIMARY KEY (`AuditId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqconditiontype` (
    `ConditionTypeId` int NOT NULL AUTO_INCREMENT,
    `ConditionTypeDesc` longtext,
    `Label` longtext,
    PRIMARY KEY (`ConditionTypeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqldatatype` (
    `DataType` longtext,
    `Category` longtext,
    `ExcelOK` tinyint(1) NOT NULL,
    `DataTypeId` int NOT NULL AUTO_INCREMENT,
    PRIMARY KEY (`DataTypeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqconditiondatatype` (
    `ConditionDataTypeId` int NOT NULL AUTO_INCREMENT,
    `DataTypeId` int NOT NULL,
    `ConditionTypeId` int NOT NULL,
    PRIMARY KEY (`ConditionDataTypeId`),
    CONSTRAINT `FK_tqqconditiondatatype_ConditionTypeId` FOREIGN KEY (`ConditionTypeId`) REFERENCES `tqqconditiontype` (`ConditionTypeId`),
    CONSTRAINT `FK_tqqconditiondatatype_DataTypeId` FOREIGN KEY (`DataTypeId`) REFERENCES `tqqsqldatatype` (`DataTypeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqcontrol` (
    `ControlId` int NOT NULL AUTO_INCREMENT,
    `IsDefault` tinyint(1) NOT NULL,
    `SourceServerName` longtext,
    `SourceSchema` longtext,
    `SourceDatabase` longtext,
    `SavedSQLObjectsFolderPath` longtext,
    `LargeQueryResultThreshhold` int NOT NULL,
    `ParameterListTypeLimit` int NOT NULL,
    `DateCreated` datetime NOT NULL,
    `DateLastChanged` datetime NOT NULL,
    `ExpireTime` int,
    `CreatedBy` longtext,
    `ChangedBy` longtext,
    `InstalledBuildLevel` longtext,
    `LimitRowExcelPerSheet` int,
    PRIMARY KEY (`ControlId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqdefaultpasswordsetting` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `PasswordDefault` longtext,
    `RequireLength` int NOT NULL,
    `RequireDigit` tinyint(1) NOT NULL,
    `RequireNonLetterOrDigit` tinyint(1) NOT NULL,
    `RequireLowercase` tinyint(1) NOT NULL,
    `RequireUppercase` tinyint(1) NOT NULL,
    `PasswordEffectiveDays` int NOT NULL,
    `ApplyPasswordExpiration` tinyint(1) NOT NULL,
    PRIMARY KEY (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqjointype` (
    `JoinTypeId` int NOT NULL AUTO_INCREMENT,
    `JoinTypeDescription` longtext,
    PRIMARY KEY (`JoinTypeId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqloginhistory` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `UserId` varchar(128) NOT NULL,
    `DatabaseId` int NOT NULL,
    `IPAddress` longtext,
    `LoginDate` datetime NOT NULL,
    PRIMARY KEY (`Id`),
    CONSTRAINT `FK_tqqloginhistory_DatabaseId` FOREIGN KEY (`DatabaseId`) REFERENCES `tqqdatabase` (`DatabaseId`),
    CONSTRAINT `FK_tqqloginhistory_UserId` FOREIGN KEY (`UserId`) REFERENCES `tqqaspnetusers` (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqnonexceldatatype` (
    `NonExportableDataType` varchar(128) NOT NULL,
    PRIMARY KEY (`NonExportableDataType`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqpermission` (
    `PermissionId` int NOT NULL AUTO_INCREMENT,
    `Permission` longtext,
    PRIMARY KEY (`PermissionId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsecurityoption` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `AspNetUserId` varchar(128) NOT NULL,
    `IsPasswordExpired` tinyint(1) NOT NULL,
    `PasswordEffectiveDays` int,
    `CreatedDate` datetime NOT NULL,
    `LastModifiedDate` datetime NOT NULL,
    `RequiredLength` int,
    `RequireDigit` tinyint(1),
    `RequireLowerCase` tinyint(1),
    `RequireUpperCase` tinyint(1),
    `RequireNonLetterOrDigit` tinyint(1),
    `RequestChangePassword` tinyint(1),
    `PasswordCreatedDate` datetime,
    PRIMARY KEY (`Id`),
    CONSTRAINT `FK_tqqsecurityoption_AspNetUserId` FOREIGN KEY (`AspNetUserId`) REFERENCES `tqqaspnetusers` (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqstatus` (
    `StatusId` int NOT NULL AUTO_INCREMENT,
    `StatusDescription` longtext,
    PRIMARY KEY (`StatusId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqtypequery` (
    `QuickQueryTypeKey` int NOT NULL AUTO_INCREMENT,
    `QuickQueryType` longtext,
    `IsActive` tinyint(1) NOT NULL,
    PRIMARY KEY (`QuickQueryTypeKey`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqtypesql` (
    `SQLTypeKey` int NOT NULL AUTO_INCREMENT,
    `SQLType` longtext,
    PRIMARY KEY (`SQLTypeKey`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlexec` (
    `SQLExecId` int NOT NULL AUTO_INCREMENT,
    `SQLName` longtext,
    `ProcName` longtext,
    `SourceServerName` longtext,
    `SQLCatalog` longtext,
    `SQLSchema` longtext,
    `FromObjectName` longtext,
    `SQLComment` longtext,
    `SQLTip` longtext,
    `QuickQueryTypeKey` int NOT NULL,
    `SQLTypeKey` int NOT NULL,
    `AppId` int NOT NULL,
    `FnId` int,
    `StatusId` int,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    `HasGrouping` tinyint(1) NOT NULL,
    `DropStatement` longtext,
    `CreateSegment` longtext,
    `ParameterSegment` longtext,
    `AsBeginInitializeSegment` longtext,
    `ProcessParams` longtext,
    `SelectStatement` longtext,
    `StaticWhere` longtext,
    `DynamicWhere` longtext,
    `SortBy` longtext,
    `ProcEnd` longtext,
    `Epilogue` longtext,
    `HasPivot` tinyint(1),
    `PivotListAggregateOption` longtext,
    `PivotListAggregateField` longtext,
    `PivotListForField` longtext,
    `PivotResultDataOption` longtext,
    `PivotResultDataFields` longtext,
    `PivotExpressionBlock` longtext,
    `TwoLevelExport` tinyint(1),
    `CollectionId` longtext,
    `ExcelTemplateToUse` longtext,
    `WorksheetToPopulate` longtext,
    `FirstDataColumn` int,
    PRIMARY KEY (`SQLExecId`),
    CONSTRAINT `FK_tqqsqlexec_QuickQueryTypeKey` FOREIGN KEY (`QuickQueryTypeKey`) REFERENCES `tqqtypequery` (`QuickQueryTypeKey`),
    CONSTRAINT `FK_tqqsqlexec_SQLTypeKey` FOREIGN KEY (`SQLTypeKey`) REFERENCES `tqqtypesql` (`SQLTypeKey`),
    CONSTRAINT `FK_tqqsqlexec_StatusId` FOREIGN KEY (`StatusId`) REFERENCES `tqqstatus` (`StatusId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlfunction` (
    `FunctionId` int NOT NULL AUTO_INCREMENT,
    `FunctionName` longtext,
    `WrapperTemplate` longtext,
    `IsScalar` tinyint(1) NOT NULL,
    `Description` longtext,
    `DatabaseTypes` longtext,
    `IsActive` tinyint(1) NOT NULL,
    `RequiresRole` longtext,
    `SQLCatalog` longtext,
    `SQLSchema` longtext,
    `CreatedDate` datetime NOT NULL,
    `CreatedBy` longtext,
    `ModifiedDate` datetime,
    `ModifiedBy` longtext,
    PRIMARY KEY (`FunctionId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlcreatorcolumn` (
    `SQLExecId` int NOT NULL,
    `SeqNo` int NOT NULL AUTO_INCREMENT,
    `ExcelColumn` longtext,
    `ColumnName` longtext,
    `NewColumnName` longtext,
    `GroupingOption` longtext,
    `ISDataType` longtext,
    `ISMaxChar` int,
    `DisplayOnOutput` tinyint(1),
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    `Expression` longtext,
    `NewColumnDataType` longtext,
    `CIROption` longtext,
    `FunctionId` int,
    `HasFunction` tinyint(1) NOT NULL,
    PRIMARY KEY (`SQLExecId`, `SeqNo`),
    KEY `IX_tqqsqlcreatorcolumn_SeqNo` (`SeqNo`),
    CONSTRAINT `FK_tqqsqlcreatorcolumn_FunctionId` FOREIGN KEY (`FunctionId`) REFERENCES `tqqsqlfunction` (`FunctionId`),
    CONSTRAINT `FK_tqqsqlcreatorcolumn_SQLExecId` FOREIGN KEY (`SQLExecId`) REFERENCES `tqqsqlexec` (`SQLExecId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlcreatorparam` (
    `SQLExecId` int NOT NULL,
    `CreatorSeq` int NOT NULL,
    `ColumnName` longtext,
    `ParamType` longtext,
    `ParamRequired` longtext,
    `ParamTip` longtext,
    `MaxEntries` int,
    `MinRequired` int,
    `ISDataType` longtext,
    `ISMaxChar` int,
    `ISPrecision` int,
    `ISScale` int,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    PRIMARY KEY (`SQLExecId`, `CreatorSeq`),
    CONSTRAINT `FK_tqqsqlcreatorparam_SQLExecId` FOREIGN KEY (`SQLExecId`) REFERENCES `tqqsqlexec` (`SQLExecId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlcreatorsortby` (
    `SQLExecId` int NOT NULL,
    `CreatorSeq` int NOT NULL,
    `ColumnName` longtext,
    `SortType` longtext,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    PRIMARY KEY (`SQLExecId`, `CreatorSeq`),
    CONSTRAINT `FK_tqqsqlcreatorsortby_SQLExecId` FOREIGN KEY (`SQLExecId`) REFERENCES `tqqsqlexec` (`SQLExecId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlcreatorstaticwhere` (
    `SQLExecId` int NOT NULL,
    `CreatorSeq` int NOT NULL AUTO_INCREMENT,
    `ColumnName` longtext,
    `ConditionType` longtext,
    `FromValue` longtext,
    `ToValue` longtext,
    `ISDataType` longtext,
    `ISMaxChar` int,
    `ISPrecision` int,
    `ISScale` int,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    `FunctionId` int,
    `HasFunction` tinyint(1) NOT NULL,
    PRIMARY KEY (`SQLExecId`, `CreatorSeq`),
    KEY `IX_tqqsqlcreatorstaticwhere_CreatorSeq` (`CreatorSeq`),
    CONSTRAINT `FK_tqqsqlcreatorstaticwhere_FunctionId` FOREIGN KEY (`FunctionId`) REFERENCES `tqqsqlfunction` (`FunctionId`),
    CONSTRAINT `FK_tqqsqlcreatorstaticwhere_SQLExecId` FOREIGN KEY (`SQLExecId`) REFERENCES `tqqsqlexec` (`SQLExecId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlexecparam` (
    `SQLExecId` int NOT NULL,
    `ParamSeq` int NOT NULL,
    `ParamDataType` longtext,
    `ParamLabel` longtext,
    `ParamFieldName` longtext,
    `RealParamName` longtext,
    `ParamTip` longtext,
    `CreatorSeq` int NOT NULL,
    `ColumnName` longtext,
    `ParamType` longtext,
    `IsRequired` tinyint(1),
    `MaxEntries` int,
    `MinRequired` int,
    `IsDataType` longtext,
    `IsMaxChar` int,
    `IsPrecision` int,
    `ParamScale` int,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    PRIMARY KEY (`SQLExecId`, `ParamSeq`),
    CONSTRAINT `FK_tqqsqlexecparam_SQLExecId` FOREIGN KEY (`SQLExecId`) REFERENCES `tqqsqlexec` (`SQLExecId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlfunctioncategory` (
    `FunctionCategoryId` int NOT NULL AUTO_INCREMENT,
    `FunctionCategory` longtext,
    `CreatedDate` datetime NOT NULL,
    `CreatedBy` longtext,
    `ModifiedDate` datetime,
    `ModifiedBy` longtext,
    PRIMARY KEY (`FunctionCategoryId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlfunctioncattag` (
    `Id` int NOT NULL AUTO_INCREMENT,
    `FunctionId` int NOT NULL,
    `FunctionCategoryId` int NOT NULL,
    PRIMARY KEY (`Id`),
    CONSTRAINT `FK_tqqsqlfunctioncattag_FunctionCategoryId` FOREIGN KEY (`FunctionCategoryId`) REFERENCES `tqqsqlfunctioncategory` (`FunctionCategoryId`),
    CONSTRAINT `FK_tqqsqlfunctioncattag_FunctionId` FOREIGN KEY (`FunctionId`) REFERENCES `tqqsqlfunction` (`FunctionId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlfunctionparameter` (
    `ParameterId` int NOT NULL AUTO_INCREMENT,
    `FunctionId` int NOT NULL,
    `ParameterName` longtext,
    `ParameterType` longtext,
    `DataType` longtext,
    `IsRequired` tinyint(1) NOT NULL,
    `DefaultValue` longtext,
    `ParameterOrder` int NOT NULL,
    `Description` longtext,
    `ValidationRule` longtext,
    PRIMARY KEY (`ParameterId`),
    CONSTRAINT `FK_tqqsqlfunctionparameter_FunctionId` FOREIGN KEY (`FunctionId`) REFERENCES `tqqsqlfunction` (`FunctionId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlview` (
    `SQLViewId` int NOT NULL AUTO_INCREMENT,
    `SQLName` longtext,
    `ViewName` longtext,
    `SourceServerName` longtext,
    `SQLCatalog` longtext,
    `SQLSchema` longtext,
    `SQLComment` longtext,
    `SQLTip` longtext,
    `AppId` int NOT NULL,
    `FnId` int,
    `StatusId` int,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    `ViewContent` longtext,
    `SourceDatabaseIDs` longtext,
    `DropStatement` longtext,
    `CreateSegment` longtext,
    `IsCreatedView` tinyint(1),
    `IncludeViews` tinyint(1) NOT NULL,
    `IsUnionAll` tinyint(1) NOT NULL,
    PRIMARY KEY (`SQLViewId`),
    CONSTRAINT `FK_tqqsqlview_StatusId` FOREIGN KEY (`StatusId`) REFERENCES `tqqstatus` (`StatusId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlfunctionrelation` (
    `RelationId` int NOT NULL AUTO_INCREMENT,
    `FunctionId` int NOT NULL,
    `SQLViewId` int,
    `SQLExecId` int,
    `SQLViewConditionId` int,
    `SQLQueryConditionId` int,
    `SQLViewColumnId` int,
    `QueryColumnId` int,
    `RelationType` longtext,
    `ArgsJson` longtext,
    `OrderIndex` int NOT NULL,
    `Notes` longtext,
    `ApplyFunctionTo` longtext,
    `CreatedDate` datetime NOT NULL,
    `CreatedBy` longtext,
    PRIMARY KEY (`RelationId`),
    CONSTRAINT `FK_tqqsqlfunctionrelation_FunctionId` FOREIGN KEY (`FunctionId`) REFERENCES `tqqsqlfunction` (`FunctionId`),
    CONSTRAINT `FK_tqqsqlfunctionrelation_SQLExecId` FOREIGN KEY (`SQLExecId`) REFERENCES `tqqsqlexec` (`SQLExecId`),
    CONSTRAINT `FK_tqqsqlfunctionrelation_SQLViewId` FOREIGN KEY (`SQLViewId`) REFERENCES `tqqsqlview` (`SQLViewId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlfunctionsyntax` (
    `SyntaxId` int NOT NULL AUTO_INCREMENT,
    `FunctionId` int NOT NULL,
    `DatabaseType` longtext,
    `SyntaxTemplate` longtext,
    `FunctionContent` longtext,
    PRIMARY KEY (`SyntaxId`),
    CONSTRAINT `FK_tqqsqlfunctionsyntax_FunctionId` FOREIGN KEY (`FunctionId`) REFERENCES `tqqsqlfunction` (`FunctionId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqtable` (
    `TableId` int NOT NULL AUTO_INCREMENT,
    `TableName` longtext,
    `DatabaseId` int NOT NULL,
    PRIMARY KEY (`TableId`),
    CONSTRAINT `FK_tqqtable_DatabaseId` FOREIGN KEY (`DatabaseId`) REFERENCES `tqqdatabase` (`DatabaseId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlviewtable` (
    `SQLViewTableId` int NOT NULL AUTO_INCREMENT,
    `SQLViewId` int NOT NULL,
    `TableAlias` longtext,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    `TableId` int NOT NULL,
    `IsControllingTable` tinyint(1),
    `OrderIndex` int NOT NULL,
    PRIMARY KEY (`SQLViewTableId`),
    CONSTRAINT `FK_tqqsqlviewtable_SQLViewId` FOREIGN KEY (`SQLViewId`) REFERENCES `tqqsqlview` (`SQLViewId`),
    CONSTRAINT `FK_tqqsqlviewtable_TableId` FOREIGN KEY (`TableId`) REFERENCES `tqqtable` (`TableId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqtablecolumn` (
    `TableColumnId` int NOT NULL AUTO_INCREMENT,
    `TableId` int NOT NULL,
    `ColumnName` longtext,
    `ISDataType` longtext,
    `ISMaxChar` int,
    `ISPrecision` int,
    `ISScale` int,
    PRIMARY KEY (`TableColumnId`),
    CONSTRAINT `FK_tqqtablecolumn_TableId` FOREIGN KEY (`TableId`) REFERENCES `tqqtable` (`TableId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlviewcolumn` (
    `SQLViewId` int NOT NULL,
    `SQLViewColumnId` int NOT NULL AUTO_INCREMENT,
    `ExcelColumn` longtext,
    `SQLViewTableId` int,
    `NewColumnName` longtext,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    `DisplayOnOutput` tinyint(1),
    `TableColumnId` int,
    `CustomColumn` longtext,
    `Expression` longtext,
    `FunctionId` int,
    `HasFunction` tinyint(1) NOT NULL,
    PRIMARY KEY (`SQLViewColumnId`),
    CONSTRAINT `FK_tqqsqlviewcolumn_FunctionId` FOREIGN KEY (`FunctionId`) REFERENCES `tqqsqlfunction` (`FunctionId`),
    CONSTRAINT `FK_tqqsqlviewcolumn_SQLViewId` FOREIGN KEY (`SQLViewId`) REFERENCES `tqqsqlview` (`SQLViewId`),
    CONSTRAINT `FK_tqqsqlviewcolumn_SQLViewTableId` FOREIGN KEY (`SQLViewTableId`) REFERENCES `tqqsqlviewtable` (`SQLViewTableId`),
    CONSTRAINT `FK_tqqsqlviewcolumn_TableColumnId` FOREIGN KEY (`TableColumnId`) REFERENCES `tqqtablecolumn` (`TableColumnId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlviewcondition` (
    `SQLViewId` int NOT NULL,
    `SQLViewConditionId` int NOT NULL AUTO_INCREMENT,
    `SQLViewTableId` int,
    `FromValue` longtext,
    `ToValue` longtext,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    `TableColumnId` int,
    `ConditionTypeId` int NOT NULL,
    `CustomCondition` longtext,
    `NewColumnDataType` longtext,
    `FunctionId` int,
    `HasFunction` tinyint(1) NOT NULL,
    PRIMARY KEY (`SQLViewConditionId`),
    CONSTRAINT `FK_tqqsqlviewcondition_ConditionTypeId` FOREIGN KEY (`ConditionTypeId`) REFERENCES `tqqconditiontype` (`ConditionTypeId`),
    CONSTRAINT `FK_tqqsqlviewcondition_FunctionId` FOREIGN KEY (`FunctionId`) REFERENCES `tqqsqlfunction` (`FunctionId`),
    CONSTRAINT `FK_tqqsqlviewcondition_SQLViewId` FOREIGN KEY (`SQLViewId`) REFERENCES `tqqsqlview` (`SQLViewId`),
    CONSTRAINT `FK_tqqsqlviewcondition_SQLViewTableId` FOREIGN KEY (`SQLViewTableId`) REFERENCES `tqqsqlviewtable` (`SQLViewTableId`),
    CONSTRAINT `FK_tqqsqlviewcondition_TableColumnId` FOREIGN KEY (`TableColumnId`) REFERENCES `tqqtablecolumn` (`TableColumnId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqsqlviewjoincolumn` (
    `SQLViewJoinColumnId` int NOT NULL AUTO_INCREMENT,
    `CreatedBy` longtext,
    `DateCreated` datetime NOT NULL,
    `ChangedBy` longtext,
    `DateLastChanged` datetime NOT NULL,
    `LeftViewTableId` int,
    `RightViewTableId` int,
    `SQLViewId` int NOT NULL,
    `JoinTypeId` int NOT NULL,
    `LeftTableColumnId` int,
    `RightTableColumnId` int,
    `LeftJoinClause` longtext,
    `RightJoinClause` longtext,
    PRIMARY KEY (`SQLViewJoinColumnId`),
    CONSTRAINT `FK_tqqsqlviewjoincolumn_JoinTypeId` FOREIGN KEY (`JoinTypeId`) REFERENCES `tqqjointype` (`JoinTypeId`),
    CONSTRAINT `FK_tqqsqlviewjoincolumn_LeftTableColumnId` FOREIGN KEY (`LeftTableColumnId`) REFERENCES `tqqtablecolumn` (`TableColumnId`),
    CONSTRAINT `FK_tqqsqlviewjoincolumn_LeftViewTableId` FOREIGN KEY (`LeftViewTableId`) REFERENCES `tqqsqlviewtable` (`SQLViewTableId`),
    CONSTRAINT `FK_tqqsqlviewjoincolumn_RightTableColumnId` FOREIGN KEY (`RightTableColumnId`) REFERENCES `tqqtablecolumn` (`TableColumnId`),
    CONSTRAINT `FK_tqqsqlviewjoincolumn_RightViewTableId` FOREIGN KEY (`RightViewTableId`) REFERENCES `tqqsqlviewtable` (`SQLViewTableId`),
    CONSTRAINT `FK_tqqsqlviewjoincolumn_SQLViewId` FOREIGN KEY (`SQLViewId`) REFERENCES `tqqsqlview` (`SQLViewId`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqqtypequerybydatabase` (
    `DatabaseId` int NOT NULL,
    `QuickQueryTypeKey` int NOT NULL,
    PRIMARY KEY (`DatabaseId`, `QuickQueryTypeKey`),
    CONSTRAINT `FK_tqqtypequerybydatabase_DatabaseId` FOREIGN KEY (`DatabaseId`) REFERENCES `tqqdatabase` (`DatabaseId`),
    CONSTRAINT `FK_tqqtypequerybydatabase_QuickQueryTypeKey` FOREIGN KEY (`QuickQueryTypeKey`) REFERENCES `tqqtypequery` (`QuickQueryTypeKey`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `tqquserdatabase` (
    `UserDatabaseId` int NOT NULL AUTO_INCREMENT,
    `DatabaseId` int NOT NULL,
    `UserId` varchar(128) NOT NULL,
    PRIMARY KEY (`UserDatabaseId`),
    CONSTRAINT `FK_tqquserdatabase_DatabaseId` FOREIGN KEY (`DatabaseId`) REFERENCES `tqqdatabase` (`DatabaseId`),
    CONSTRAINT `FK_tqquserdatabase_UserId` FOREIGN KEY (`UserId`) REFERENCES `tqqaspnetusers` (`Id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE UNIQUE INDEX `UserNameIndex` ON `tqqaspnetusers` (`UserName`);
CREATE UNIQUE INDEX `RoleNameIndex` ON `tqqaspnetroles` (`Name`);
