-- EQQDemo (PostgreSQL) routines. The installer passes this file through string.Format (host name as the
-- first argument), so it holds no curly braces. It is also re-run on upgrade: everything is CREATE OR REPLACE.

CREATE OR REPLACE VIEW public.v_order_details AS
SELECT o.order_id, o.order_date, c.customer_name, c.country, p.product_name, p.category,
       o.quantity, p.unit_price, o.total_amount
FROM public.orders o
JOIN public.customers c ON c.customer_id = o.customer_id
JOIN public.products p ON p.product_id = o.product_id;

CREATE OR REPLACE FUNCTION public.f_sales_by_category(p_from date DEFAULT NULL, p_to date DEFAULT NULL)
RETURNS TABLE (category varchar, order_count bigint, total_amount numeric)
LANGUAGE sql STABLE AS $$
    SELECT p.category, count(*), sum(o.total_amount)
    FROM public.orders o
    JOIN public.products p ON p.product_id = o.product_id
    WHERE (p_from IS NULL OR o.order_date >= p_from)
      AND (p_to IS NULL OR o.order_date <= p_to)
    GROUP BY p.category
    ORDER BY p.category;
$$;

DO $$
BEGIN
    IF EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'EQQLogin') THEN
        EXECUTE 'GRANT SELECT ON public.v_order_details TO "EQQLogin"';
        EXECUTE 'GRANT EXECUTE ON FUNCTION public.f_sales_by_category(date, date) TO "EQQLogin"';
    END IF;
END
$$;
