-- EQQuery (MySQL / MariaDB) routines the installer and WelveRio call, and the objects of the seeded saved view and query.
-- The installer passes this file through string.Format (host name as the first argument), so it holds no curly braces.

-- MySql.Data (the installer's client) fails on statements that leave notes (DROP ... IF EXISTS of a missing object):
SET SESSION sql_notes = 0;
USE `EQQuery`;

-- Fills tqqtable / tqqtablecolumn for a registered database from information_schema
-- (called by DatabaseRepositoryMySQL as: call pQQFillOutTableInformation (ServerInstance, DatabaseName)).
DROP PROCEDURE IF EXISTS `pQQFillOutTableInformation`;

DELIMITER $$
CREATE PROCEDURE `pQQFillOutTableInformation`(IN p_serverinstance VARCHAR(255), IN p_databasename VARCHAR(255))
BEGIN
    DECLARE v_db_id INT DEFAULT NULL;

    SELECT d.`DatabaseId` INTO v_db_id FROM `tqqdatabase` d
    WHERE d.`Database` = p_databasename AND (d.`ServerInstance` = p_serverinstance OR d.`ServerInstance` LIKE CONCAT(p_serverinstance, ':%'))
    ORDER BY d.`DatabaseId` LIMIT 1;

    IF v_db_id IS NOT NULL THEN
        INSERT INTO `tqqtable` (`DatabaseId`, `TableName`)
        SELECT v_db_id, t.TABLE_NAME
        FROM information_schema.TABLES t
        WHERE t.TABLE_SCHEMA = p_databasename
          AND NOT EXISTS (SELECT 1 FROM `tqqtable` x WHERE x.`DatabaseId` = v_db_id AND x.`TableName` = t.TABLE_NAME);

        INSERT INTO `tqqtablecolumn` (`TableId`, `ColumnName`, `ISDataType`, `ISMaxChar`, `ISPrecision`, `ISScale`)
        SELECT tb.`TableId`, c.COLUMN_NAME, c.DATA_TYPE, LEAST(c.CHARACTER_MAXIMUM_LENGTH, 2147483647), c.NUMERIC_PRECISION, c.NUMERIC_SCALE
        FROM information_schema.COLUMNS c
        JOIN `tqqtable` tb ON tb.`DatabaseId` = v_db_id AND tb.`TableName` = c.TABLE_NAME
        WHERE c.TABLE_SCHEMA = p_databasename
          AND NOT EXISTS (SELECT 1 FROM `tqqtablecolumn` x WHERE x.`TableId` = tb.`TableId` AND x.`ColumnName` = c.COLUMN_NAME)
        ORDER BY tb.`TableId`, c.ORDINAL_POSITION;
    END IF;
END$$
DELIMITER ;

-- Called by the installer after the scripts (MySQLDataAccess.SetUpClientData:
-- CALL pQQSetUpClientData(servername ("host:port"), databasename, savedsqlobjectspath)). It ends with a one-row result,
-- returnVal = 1. (Called as text: MySql.Data 6.9's CommandType.StoredProcedure reads the procedure's parameters from
-- utf8mb3 metadata, which it cannot decode on MariaDB 10.6+.)
-- Points the control row at the client database and the saved-objects folder, registers the client database
-- (the demo database is registered by the seed data), gives the demo database's users and query types to it,
-- and fills the table lists.
DROP PROCEDURE IF EXISTS `pQQSetUpClientData`;

DELIMITER $$
CREATE PROCEDURE `pQQSetUpClientData`(IN servername VARCHAR(255), IN databasename VARCHAR(255),
    IN savedsqlobjectspath VARCHAR(1000))
BEGIN
    DECLARE v_demo_id INT DEFAULT NULL;
    DECLARE v_db_id INT DEFAULT NULL;

    UPDATE `tqqcontrol`
    SET `SourceServerName` = servername, `SourceSchema` = databasename, `SourceDatabase` = databasename,
        `SavedSQLObjectsFolderPath` = savedsqlobjectspath, `DateLastChanged` = NOW(), `ChangedBy` = 'Installer'
    WHERE `IsDefault` = 1;

    UPDATE `tqqdatabase` SET `ServerInstance` = servername WHERE `Database` = 'EQQDemo';
    SELECT `DatabaseId` INTO v_demo_id FROM `tqqdatabase` WHERE `Database` = 'EQQDemo' ORDER BY `DatabaseId` LIMIT 1;

    SELECT `DatabaseId` INTO v_db_id FROM `tqqdatabase`
    WHERE `ServerInstance` = servername AND `Database` = databasename ORDER BY `DatabaseId` LIMIT 1;
    IF v_db_id IS NULL THEN
        INSERT INTO `tqqdatabase` (`ServerInstance`, `Database`, `Schema`, `IsActive`) VALUES (servername, databasename, databasename, 1);
        SET v_db_id = LAST_INSERT_ID();
    END IF;

    INSERT INTO `tqquserdatabase` (`DatabaseId`, `UserId`)
    SELECT v_db_id, ud.`UserId` FROM `tqquserdatabase` ud
    WHERE ud.`DatabaseId` = v_demo_id
      AND NOT EXISTS (SELECT 1 FROM `tqquserdatabase` x WHERE x.`DatabaseId` = v_db_id AND x.`UserId` = ud.`UserId`);

    INSERT INTO `tqqtypequerybydatabase` (`DatabaseId`, `QuickQueryTypeKey`)
    SELECT v_db_id, q.`QuickQueryTypeKey` FROM `tqqtypequerybydatabase` q
    WHERE q.`DatabaseId` = v_demo_id
      AND NOT EXISTS (SELECT 1 FROM `tqqtypequerybydatabase` x WHERE x.`DatabaseId` = v_db_id AND x.`QuickQueryTypeKey` = q.`QuickQueryTypeKey`);

    CALL `pQQFillOutTableInformation`(servername, databasename);
    IF v_demo_id IS NOT NULL AND v_demo_id <> v_db_id THEN
        CALL `pQQFillOutTableInformation`(servername, 'EQQDemo');
    END IF;

    SELECT 1 AS `returnVal`;
END$$
DELIMITER ;

-- Saved view "Customer Orders" on the demo database.
CREATE OR REPLACE VIEW `vQQ_Customer_Orders_EQQDemo` AS
SELECT o.`order_id`, o.`order_date`, c.`customer_name`, c.`country`, p.`product_name`, p.`category`, o.`quantity`, o.`total_amount`
FROM `EQQDemo`.`orders` o
JOIN `EQQDemo`.`customers` c ON c.`customer_id` = o.`customer_id`
JOIN `EQQDemo`.`products` p ON p.`product_id` = o.`product_id`;

-- Saved query "Customer Orders": one page of rows (RowIndex = offset, '-1' for the first page; RowSize = page size,
-- NULL for all rows), then, when RowIndex is '-1', a second result with the total row count.
DROP PROCEDURE IF EXISTS `pQQ_Customer_Orders_EQQDemo`;

DELIMITER $$
CREATE PROCEDURE `pQQ_Customer_Orders_EQQDemo`(IN RowIndex VARCHAR(20), IN RowSize VARCHAR(20))
BEGIN
    DECLARE RowIndexInt INT DEFAULT 0;
    DECLARE RowSizeInt INT DEFAULT 0;

    SET RowIndexInt = IF(RowIndex IS NULL OR RowIndex = '-1', 0, CAST(RowIndex AS SIGNED));
    SET RowSizeInt = IFNULL(CAST(RowSize AS SIGNED), (SELECT COUNT(1) FROM `vQQ_Customer_Orders_EQQDemo`));

    SELECT `order_id`, `order_date`, `customer_name`, `country`, `product_name`, `category`, `quantity`, `total_amount`
    FROM `vQQ_Customer_Orders_EQQDemo`
    ORDER BY `order_id` ASC
    LIMIT RowIndexInt, RowSizeInt;

    IF RowIndex = '-1' THEN
        SELECT COUNT(*) AS `TotalRows` FROM `vQQ_Customer_Orders_EQQDemo`;
    END IF;
END$$
DELIMITER ;
