-- EQQuery (PostgreSQL) routines the installer and WelveRio call.
-- The installer splits this file before each "CREATE OR REPLACE" + "PROCEDURE" and runs the pieces one by one,
-- then calls fQQ_SetupFDWConnection; so that function comes first, in the first piece.

-- Links a client database into EQQuery through postgres_fdw: a foreign server "<db>_FDW_Server", a user mapping for
-- p_username (the local role, EQQLogin) that connects as the server administrator "postgres" with p_password
-- (the installer and DatabaseRepositoryPostgreSQL pass the administrator's password), and schema "<db>_FDW" holding
-- the client schema's tables as foreign tables (the schema generated views and queries read from).
-- Re-running it refreshes the server options and the password and imports only the tables not yet imported.
CREATE OR REPLACE FUNCTION public."fQQ_SetupFDWConnection"(p_username text, p_password text, p_target_db text,
    p_host text, p_port text, p_schema text)
RETURNS boolean
LANGUAGE plpgsql AS $$
DECLARE
    v_server text := p_target_db || '_FDW_Server';
    v_local_schema text := p_target_db || '_FDW';
    v_existing text;
BEGIN
    IF EXISTS (SELECT 1 FROM pg_foreign_server WHERE srvname = v_server) THEN
        EXECUTE format('ALTER SERVER %I OPTIONS (SET host %L, SET port %L, SET dbname %L)', v_server, p_host, p_port, p_target_db);
    ELSE
        EXECUTE format('CREATE SERVER %I FOREIGN DATA WRAPPER postgres_fdw OPTIONS (host %L, port %L, dbname %L)', v_server, p_host, p_port, p_target_db);
    END IF;

    EXECUTE format('DROP USER MAPPING IF EXISTS FOR %I SERVER %I', p_username, v_server);
    EXECUTE format('CREATE USER MAPPING FOR %I SERVER %I OPTIONS (user %L, password %L)', p_username, v_server, 'postgres', p_password);

    EXECUTE format('CREATE SCHEMA IF NOT EXISTS %I', v_local_schema);

    SELECT string_agg(quote_ident(c.relname), ', ') INTO v_existing
    FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
    WHERE n.nspname = v_local_schema AND c.relkind = 'f';

    IF v_existing IS NULL THEN
        EXECUTE format('IMPORT FOREIGN SCHEMA %I FROM SERVER %I INTO %I', p_schema, v_server, v_local_schema);
    ELSE
        EXECUTE format('IMPORT FOREIGN SCHEMA %I EXCEPT (%s) FROM SERVER %I INTO %I', p_schema, v_existing, v_server, v_local_schema);
    END IF;

    RETURN true;
END;
$$;

-- Fills tQQTable / tQQTableColumn for a registered database from the foreign tables in its "<db>_FDW" schema
-- (called by DatabaseRepositoryPostgreSQL as: call public."pQQFillOutTableInformation"(ServerInstance, DatabaseName)).
CREATE OR REPLACE PROCEDURE public."pQQFillOutTableInformation"(serverinstance text, databasename text)
LANGUAGE plpgsql AS $$
DECLARE
    v_db_id integer;
BEGIN
    SELECT "DatabaseId" INTO v_db_id FROM public."tQQDatabase"
    WHERE "ServerInstance" = serverinstance AND "Database" = databasename
    ORDER BY "DatabaseId" LIMIT 1;
    IF v_db_id IS NULL THEN
        RETURN;
    END IF;

    INSERT INTO public."tQQTable" ("DatabaseId", "TableName", "TableDescription", "IsActive")
    SELECT v_db_id, t.table_name, t.table_name, true
    FROM information_schema.tables t
    WHERE t.table_schema = databasename || '_FDW'
      AND NOT EXISTS (SELECT 1 FROM public."tQQTable" x WHERE x."DatabaseId" = v_db_id AND x."TableName" = t.table_name);

    INSERT INTO public."tQQTableColumn" ("TableId", "ColumnName", "ISDataType", "ISMaxChar", "ISPrecision", "ISScale")
    SELECT tb."TableId", c.column_name, c.data_type, c.character_maximum_length, c.numeric_precision, c.numeric_scale
    FROM information_schema.columns c
    JOIN public."tQQTable" tb ON tb."DatabaseId" = v_db_id AND tb."TableName" = c.table_name
    WHERE c.table_schema = databasename || '_FDW'
      AND NOT EXISTS (SELECT 1 FROM public."tQQTableColumn" x WHERE x."TableId" = tb."TableId" AND x."ColumnName" = c.column_name)
    ORDER BY tb."TableId", c.ordinal_position;
END;
$$;

-- Called by the installer after the scripts (PostgreSQLDataAccess.SetUpClientData:
-- CALL public."pQQSetUpClientData"(servername, schemaname, databasename, savedsqlobjectspath)).
-- Points the control row at the client database and the saved-objects folder, registers the client database
-- (the demo database is registered by the seed data), gives the demo database's users and query types to it,
-- and fills the table lists. "returnVal" comes back as 1.
CREATE OR REPLACE PROCEDURE public."pQQSetUpClientData"(servername text, schemaname text, databasename text,
    savedsqlobjectspath text, INOUT "returnVal" integer DEFAULT 0)
LANGUAGE plpgsql AS $$
DECLARE
    v_demo_id integer;
    v_db_id integer;
BEGIN
    UPDATE public."tQQControl"
    SET "SourceServerName" = servername, "SourceSchema" = schemaname, "SourceDatabase" = databasename,
        "SavedSQLObjectsFolderPath" = savedsqlobjectspath, "DateLastChanged" = now(), "ChangedBy" = 'Installer'
    WHERE "IsDefault" = true;

    UPDATE public."tQQDatabase" SET "ServerInstance" = servername WHERE "Database" = 'EQQDemo';
    SELECT "DatabaseId" INTO v_demo_id FROM public."tQQDatabase" WHERE "Database" = 'EQQDemo' ORDER BY "DatabaseId" LIMIT 1;

    SELECT "DatabaseId" INTO v_db_id FROM public."tQQDatabase"
    WHERE "ServerInstance" = servername AND "Database" = databasename ORDER BY "DatabaseId" LIMIT 1;
    IF v_db_id IS NULL THEN
        INSERT INTO public."tQQDatabase" ("ServerInstance", "Database", "Schema", "IsActive")
        VALUES (servername, databasename, schemaname, true)
        RETURNING "DatabaseId" INTO v_db_id;
    END IF;

    INSERT INTO public."tQQUserDatabase" ("DatabaseId", "UserId")
    SELECT v_db_id, ud."UserId" FROM public."tQQUserDatabase" ud
    WHERE ud."DatabaseId" = v_demo_id
      AND NOT EXISTS (SELECT 1 FROM public."tQQUserDatabase" x WHERE x."DatabaseId" = v_db_id AND x."UserId" = ud."UserId");

    INSERT INTO public."tQQTypeQueryByDatabase" ("DatabaseId", "QuickQueryTypeKey")
    SELECT v_db_id, q."QuickQueryTypeKey" FROM public."tQQTypeQueryByDatabase" q
    WHERE q."DatabaseId" = v_demo_id
      AND NOT EXISTS (SELECT 1 FROM public."tQQTypeQueryByDatabase" x WHERE x."DatabaseId" = v_db_id AND x."QuickQueryTypeKey" = q."QuickQueryTypeKey");

    CALL public."pQQFillOutTableInformation"(servername, databasename);
    IF v_demo_id IS NOT NULL AND v_demo_id <> v_db_id THEN
        CALL public."pQQFillOutTableInformation"(servername, 'EQQDemo');
    END IF;

    "returnVal" := 1;
END;
$$;
