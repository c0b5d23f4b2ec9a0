-- Uninstall EQQ from MySQL / MariaDB. Run by the installer as the server administrator (through string.Format with
-- the host name, so it holds no curly braces).
-- MySql.Data (the installer's client) fails on statements that leave notes (DROP ... IF EXISTS of a missing object):
SET SESSION sql_notes = 0;

DROP DATABASE IF EXISTS `EQQuery`;
DROP DATABASE IF EXISTS `EQQDemo`;
DROP USER IF EXISTS 'EQQLogin'@'%';
DROP USER IF EXISTS 'EQQLogin'@'localhost';
