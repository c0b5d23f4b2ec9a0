-- EQQuery (PostgreSQL) seed rows: control row, look-up lists, roles, the default password setting,
-- the default administrator (admin / QuickQuery@123, the PasswordDefault below) and the demo database with one saved query.
-- pQQSetUpClientData (run by the installer afterwards) sets the server name and the saved-objects folder.

INSERT INTO public."tQQControl" ("ControlId", "IsDefault", "SourceServerName", "SourceSchema", "SourceDatabase",
    "SavedSQLObjectsFolderPath", "LargeQueryResultThreshhold", "ParameterListTypeLimit", "DateCreated", "DateLastChanged",
    "ExpireTime", "CreatedBy", "ChangedBy", "InstalledBuildLevel", "LimitRowExcelPerSheet")
VALUES (1, true, 'localhost:5432', 'public', 'EQQDemo', 'EQQControl/SavedSQLObjects', 10000, 100, now(), now(),
    60, 'Installer', 'Installer', '2023-1.0-0', 1000000);

-- Status ids: 1 In Process, 2 All Saved, 3 Generated, 4 Active, 5 Inactive, 6 Void ((int)Constants.Status must match).
INSERT INTO public."tQQStatus" ("StatusId", "StatusDescription") VALUES
(1, 'In Process'), (2, 'All Saved'), (3, 'Generated'), (4, 'Active'), (5, 'Inactive'), (6, 'Void');

INSERT INTO public."tQQTypeQuery" ("QuickQueryTypeKey", "QuickQueryType", "IsActive") VALUES
(1, 'Who or What', true), (2, 'Data Audit', true);

INSERT INTO public."tQQTypeSQL" ("SQLTypeKey", "SQLType") VALUES (1, 'Recordset'), (2, 'Scalar'), (3, 'NonQuery');

INSERT INTO public."tQQJoinType" ("JoinTypeId", "JoinTypeDescription") VALUES
(1, 'INNER JOIN'), (2, 'LEFT JOIN'), (3, 'RIGHT JOIN'), (4, 'FULL JOIN');

-- ConditionTypeDesc holds the Constants.ConditionType member name; Label is what the UI shows.
INSERT INTO public."tQQConditionType" ("ConditionTypeId", "ConditionTypeDesc", "Label") VALUES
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

INSERT INTO public."tQQSQLDataType" ("DataTypeId", "DataType", "Category", "ExcelOK") VALUES
(1, 'smallint', 'Numeric', true),
(2, 'integer', 'Numeric', true),
(3, 'bigint', 'Numeric', true),
(4, 'numeric', 'Numeric', true),
(5, 'real', 'Numeric', true),
(6, 'double precision', 'Numeric', true),
(7, 'character varying', 'String', true),
(8, 'character', 'String', true),
(9, 'text', 'String', true),
(10, 'date', 'Date', true),
(11, 'timestamp without time zone', 'Date', true),
(12, 'timestamp with time zone', 'Date', true),
(13, 'time without time zone', 'Date', true),
(14, 'boolean', 'Boolean', true),
(15, 'uuid', 'String', true),
(16, 'json', 'String', false),
(17, 'jsonb', 'String', false),
(18, 'bytea', 'Binary', false);

-- Which conditions fit which data category: outputs, equality, lists and null checks fit all;
-- ranges and comparisons fit numbers and dates; text matching fits strings.
INSERT INTO public."tQQConditionDataType" ("DataTypeId", "ConditionTypeId")
SELECT d."DataTypeId", c."ConditionTypeId"
FROM public."tQQSQLDataType" d CROSS JOIN public."tQQConditionType" c
WHERE d."Category" <> 'Binary'
  AND (c."ConditionTypeDesc" IN ('Output', 'IsEqualTo', 'IsNotEqualTo', 'ListInclude', 'ListExclude', 'IsNullOrNotNull')
       OR (d."Category" IN ('Numeric', 'Date') AND c."ConditionTypeDesc" IN ('IsLessThan', 'IsLessThanOrEqualTo', 'IsGreaterThan', 'IsGreaterThanOrEqualTo', 'FromToRange'))
       OR (d."Category" = 'String' AND c."ConditionTypeDesc" IN ('BeginsWith', 'DoesNotBeginWith', 'Contains', 'DoesNotContain', 'EndsWith', 'DoesNotEndWith')))
ORDER BY d."DataTypeId", c."ConditionTypeId";

INSERT INTO public."tQQNonExcelDataType" ("NonExportableDataType") VALUES ('bytea'), ('json'), ('jsonb'), ('xml');

INSERT INTO public."tQQPermission" ("PermissionId", "Permission") VALUES (1, 'View'), (2, 'Use');

INSERT INTO public."tQQDefaultPasswordSetting" ("Id", "PasswordDefault", "RequireLength", "RequireDigit",
    "RequireNonLetterOrDigit", "RequireLowercase", "RequireUppercase", "PasswordEffectiveDays", "ApplyPasswordExpiration")
VALUES (1, 'QuickQuery@123', 8, true, true, true, true, 90, false);

-- Roles and their templates. Role levels: 0 none, 1 View, 2 Use (Constants.EQQPermissionLevel).
INSERT INTO public."tQQAspNetRole" ("Id", "Name") VALUES
('31e4fb73-b402-4bab-a2f3-549498ed4421', 'Administrator'),
('5745e707-867b-403f-afa1-e556b6cccf51', 'Query Manager'),
('8703563a-6e3b-4619-ac78-24b20ce7564b', 'Query User');

INSERT INTO public."tQQAspNetUserRoleTemplate" ("RoleID", "UseQQ", "ManageQQ", "ManageView", "SettingsAdmin",
    "SecurityAdmin", "UpdateAppData", "ManageFunction") VALUES
('31e4fb73-b402-4bab-a2f3-549498ed4421', 2, 2, 2, 2, 2, 2, 2),
('5745e707-867b-403f-afa1-e556b6cccf51', 2, 2, 2, 1, 0, 2, 2),
('8703563a-6e3b-4619-ac78-24b20ce7564b', 2, 1, 1, 0, 0, 0, 1);

-- The demo database (DatabaseId 1); pQQSetUpClientData sets its ServerInstance to the installed server.
INSERT INTO public."tQQDatabase" ("DatabaseId", "ServerInstance", "Database", "Schema", "IsActive")
VALUES (1, 'localhost:5432', 'EQQDemo', 'public', true);

INSERT INTO public."tQQTypeQueryByDatabase" ("DatabaseId", "QuickQueryTypeKey") VALUES (1, 1), (1, 2);

-- Default administrator. PasswordHash: ASP.NET Identity v2 format (base64 of 0x00 + 16-byte salt +
-- 32-byte PBKDF2-HMAC-SHA1 subkey, 1000 iterations) of 'QuickQuery@123'.
INSERT INTO public."tQQAspNetUser" ("Id", "OwnName", "Email", "EmailConfirmed", "PasswordHash", "SecurityStamp",
    "PhoneNumber", "PhoneNumberConfirmed", "TwoFactorEnabled", "LockoutEndDateUtc", "LockoutEnabled",
    "AccessFailedCount", "UserName", "TokenEmailConfirmed", "DatabaseId", "DefaultPassword", "OTPCode", "OTPCreatedDate")
VALUES ('1c137bf7-9bc8-45f3-958a-33847f6b8c3b', 'Administrator', 'admin@eqq.local', true,
    'AFo8nh97LUpsjg8aO1x9ni80T6TMbt5blXknhX566UQBcrQCBjiUQiLFiXQf4yd+4A==', '1537e503-c59c-400b-8905-ce7a1f7fd212',
    NULL, false, false, NULL, false, 0, 'admin', NULL, 1, true, NULL, NULL);

INSERT INTO public."tQQAspNetUserRole" ("UserId", "RoleId", "UseQQ", "ManageQQ", "ManageView", "SettingsAdmin",
    "SecurityAdmin", "UpdateAppData", "ManageFunction")
VALUES ('1c137bf7-9bc8-45f3-958a-33847f6b8c3b', '31e4fb73-b402-4bab-a2f3-549498ed4421', 2, 2, 2, 2, 2, 2, 2);

INSERT INTO public."tQQUserDatabase" ("UserDatabaseId", "DatabaseId", "UserId")
VALUES (1, 1, '1c137bf7-9bc8-45f3-958a-33847f6b8c3b');

-- PasswordEffectiveDays -1: the password does not expire.
INSERT INTO public."tQQSecurityOption" ("Id", "AspNetUserId", "IsPasswordExpired", "PasswordEffectiveDays", "CreatedDate",
    "LastModifiedDate", "RequiredLength", "RequireDigit", "RequireLowerCase", "RequireUpperCase",
    "RequireNonLetterOrDigit", "RequestChangePassword", "PasswordCreatedDate")
VALUES (1, '1c137bf7-9bc8-45f3-958a-33847f6b8c3b', false, -1, now(), now(), 8, true, true, true, true, false, now());

-- One saved view and one saved query on the demo database (objects created in 4_EQQuery_Functions.sql).
INSERT INTO public."tQQSQLView" ("SQLViewId", "SQLName", "ViewName", "SourceServerName", "SQLCatalog", "SQLSchema",
    "SQLComment", "SQLTip", "AppId", "FnId", "StatusId", "CreatedBy", "DateCreated", "ChangedBy", "DateLastChanged",
    "ViewContent", "SourceDatabaseIDs", "DropStatement", "CreateSegment", "IsCreatedView", "IncludeViews", "IsUnionAll")
VALUES (1, 'vQQ_Customer_Orders_EQQDemo', 'Customer Orders', 'localhost:5432', 'EQQDemo', 'public',
    'Orders with their customer and product', 'Customer orders', 0, NULL, 4, 'admin', now(), 'admin', now(),
    'SELECT o.order_id, o.order_date, c.customer_name, c.country, p.product_name, p.category, o.quantity, o.total_amount FROM "EQQDemo_FDW".orders o JOIN "EQQDemo_FDW".customers c ON c.customer_id = o.customer_id JOIN "EQQDemo_FDW".products p ON p.product_id = o.product_id',
    '1', 'DROP VIEW IF EXISTS public."vQQ_Customer_Orders_EQQDemo";', 'CREATE OR REPLACE VIEW public."vQQ_Customer_Orders_EQQDemo" AS ',
    true, false, false);

INSERT INTO public."tQQSQLExec" ("SQLExecId", "SQLName", "ProcName", "SourceServerName", "SQLCatalog", "SQLSchema",
    "FromObjectName", "SQLComment", "SQLTip", "QuickQueryTypeKey", "SQLTypeKey", "AppId", "FnId", "StatusId",
    "CreatedBy", "DateCreated", "ChangedBy", "DateLastChanged", "HasGrouping", "DropStatement", "CreateSegment",
    "ParameterSegment", "AsBeginInitializeSegment", "ProcessParams", "SelectStatement", "StaticWhere", "DynamicWhere",
    "SortBy", "ProcEnd", "Epilogue", "HasPivot", "TwoLevelExport", "CollectionId", "ExcelTemplateToUse",
    "WorksheetToPopulate", "FirstDataColumn")
VALUES (1, 'Customer Orders', 'pQQ_Customer_Orders_EQQDemo', 'localhost:5432', 'EQQDemo', 'public',
    'vQQ_Customer_Orders_EQQDemo', 'All demo orders with customer and product', 'Customer orders', 1, 1, 0, NULL, 4,
    'admin', now(), 'admin', now(), false,
    'DROP FUNCTION IF EXISTS public."pQQ_Customer_Orders_EQQDemo";', 'CREATE OR REPLACE FUNCTION public."pQQ_Customer_Orders_EQQDemo"',
    'RowIndex VARCHAR(20), RowSize VARCHAR(20), IsEpilogue BOOLEAN', NULL, NULL,
    'SELECT "order_id", "order_date", "customer_name", "country", "product_name", "category", "quantity", "total_amount" FROM public."vQQ_Customer_Orders_EQQDemo"',
    NULL, NULL, '"order_id" ASC', NULL, NULL, false, false, NULL, NULL, NULL, NULL);

INSERT INTO public."tQQSQLCreatorColumn" ("SQLExecId", "SeqNo", "ExcelColumn", "ColumnName", "NewColumnName",
    "GroupingOption", "ISDataType", "ISMaxChar", "DisplayOnOutput", "CreatedBy", "DateCreated", "ChangedBy",
    "DateLastChanged", "Expression", "NewColumnDataType", "CIROption", "FunctionId", "HasFunction") VALUES
(1, 1, 'A', 'order_id', NULL, 'NONE', 'integer', NULL, true, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, false),
(1, 2, 'B', 'order_date', NULL, 'NONE', 'date', NULL, true, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, false),
(1, 3, 'C', 'customer_name', NULL, 'NONE', 'character varying', 100, true, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, false),
(1, 4, 'D', 'country', NULL, 'NONE', 'character varying', 60, true, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, false),
(1, 5, 'E', 'product_name', NULL, 'NONE', 'character varying', 100, true, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, false),
(1, 6, 'F', 'category', NULL, 'NONE', 'character varying', 60, true, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, false),
(1, 7, 'G', 'quantity', NULL, 'NONE', 'integer', NULL, true, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, false),
(1, 8, 'H', 'total_amount', NULL, 'NONE', 'numeric', NULL, true, 'admin', now(), 'admin', now(), NULL, NULL, NULL, NULL, false);

INSERT INTO public."tQQSQLCreatorSortBy" ("SQLExecId", "CreatorSeq", "ColumnName", "SortType", "CreatedBy",
    "DateCreated", "ChangedBy", "DateLastChanged")
VALUES (1, 1, 'order_id', 'ASC', 'admin', now(), 'admin', now());

-- Identity columns: continue after the ids given above.
DO $$
DECLARE
    r record;
BEGIN
    FOR r IN SELECT table_name, column_name FROM information_schema.columns
             WHERE table_schema = 'public' AND is_identity = 'YES'
    LOOP
        EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), COALESCE((SELECT max(%I) FROM public.%I), 0) + 1, false)',
                       'public.' || quote_ident(r.table_name), r.column_name, r.column_name, r.table_name);
    END LOOP;
END
$$;
