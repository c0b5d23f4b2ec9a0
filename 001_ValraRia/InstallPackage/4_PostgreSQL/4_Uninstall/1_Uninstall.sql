-- Uninstall EQQ from PostgreSQL. Run by the installer on database "postgres" as the server administrator, split
-- after each semicolon and run statement by statement (so no semicolon may stand in a comment or a body here).
-- Afterwards the installer revokes EQQLogin's rights on the client databases and drops EQQLogin.
-- GrantUserToDatabase made EQQLogin the owner of database postgres: take it back, or EQQLogin cannot be dropped.
SELECT pg_terminate_backend(pid) FROM pg_stat_activity WHERE datname IN ('EQQuery', 'EQQDemo') AND pid <> pg_backend_pid();
DROP DATABASE IF EXISTS "EQQuery";
DROP DATABASE IF EXISTS "EQQDemo";
ALTER DATABASE postgres OWNER TO CURRENT_USER;
