-- EQQuery (PostgreSQL) objects of the seeded saved view and query. The installer splits this file before each
-- "CREATE OR REPLACE" + "FUNCTION" and runs the pieces one by one, after fQQ_SetupFDWConnection has imported the
-- demo tables into schema "EQQDemo_FDW".

CREATE OR REPLACE VIEW public."vQQ_Customer_Orders_EQQDemo" AS
SELECT o.order_id, o.order_date, c.customer_name, c.country, p.product_name, p.category, o.quantity, o.total_amount
FROM "EQQDemo_FDW".orders o
JOIN "EQQDemo_FDW".customers c ON c.customer_id = o.customer_id
JOIN "EQQDemo_FDW".products p ON p.product_id = o.product_id;

-- Saved query "Customer Orders" in the form GenerateHelper generates (run by UseQueryRepositoryPostgreSQL as
-- SELECT * FROM public."pQQ_Customer_Orders_EQQDemo"(rowindex, rowsize, isepilogue)): one JSON value
-- with "Result" (the rows of the page) and "Count" (the row count when RowIndex is '-1').
CREATE OR REPLACE FUNCTION public."pQQ_Customer_Orders_EQQDemo"
(
RowIndex VARCHAR(20),
RowSize VARCHAR(20),
IsEpilogue BOOLEAN
)
RETURNS JSON AS $$
DECLARE
mySqlStmt TEXT;
mySqlCountStmt TEXT;
count_result INT;
RowIndexInt INT;
RowSizeInt INT;
IsEpilogueBoolean BOOLEAN;
result JSON;
BEGIN
RowIndexInt := COALESCE(NULLIF(CAST(RowIndex AS INT), -1), 0);
RowSizeInt := COALESCE(CAST(RowSize AS INT), (SELECT COUNT(1) FROM public."vQQ_Customer_Orders_EQQDemo"));
IsEpilogueBoolean := COALESCE(isepilogue, FALSE);
IF RowIndex != '-1' THEN
mySqlStmt := 'SELECT json_build_object(''Result'', json_agg(t), ''Count'', NULL)
FROM (SELECT "order_id", "order_date", "customer_name", "country", "product_name", "category", "quantity", "total_amount"
FROM public."vQQ_Customer_Orders_EQQDemo"
WHERE 1=1 ORDER BY "order_id" ASC LIMIT ' || RowSizeInt || ' OFFSET ' || RowIndexInt || ' )t';
EXECUTE mySqlStmt INTO result;
ELSE
mySqlCountStmt := 'SELECT COUNT(*) FROM (SELECT * FROM public."vQQ_Customer_Orders_EQQDemo" WHERE 1=1 )t';
EXECUTE mySqlCountStmt INTO count_result;
mySqlStmt := 'SELECT json_build_object(''Result'', json_agg(t), ''Count'', ' || count_result || ')
FROM (SELECT "order_id", "order_date", "customer_name", "country", "product_name", "category", "quantity", "total_amount"
FROM public."vQQ_Customer_Orders_EQQDemo"
WHERE 1=1 ORDER BY "order_id" ASC LIMIT ' || RowSizeInt || ' OFFSET ' || RowIndexInt || ' )t';
EXECUTE mySqlStmt INTO result;
END IF;
RETURN result;
END;
$$ LANGUAGE plpgsql;
