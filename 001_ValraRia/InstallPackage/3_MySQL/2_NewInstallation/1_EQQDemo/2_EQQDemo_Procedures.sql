-- EQQDemo (MySQL / MariaDB) routines. Also re-run by the installer on upgrade, so every object is dropped first.

-- MySql.Data (the installer's client) fails on statements that leave notes (DROP ... IF EXISTS of a missing object):
SET SESSION sql_notes = 0;
USE `EQQDemo`;

CREATE OR REPLACE VIEW `v_order_details` AS
SELECT o.`order_id`, o.`order_date`, c.`customer_name`, c.`country`, p.`product_name`, p.`category`,
       o.`quantity`, p.`unit_price`, o.`total_amount`
FROM `orders` o
JOIN `customers` c ON c.`customer_id` = o.`customer_id`
JOIN `products` p ON p.`product_id` = o.`product_id`;

DROP PROCEDURE IF EXISTS `p_sales_by_category`;

DELIMITER $$
CREATE PROCEDURE `p_sales_by_category`(IN p_from DATE, IN p_to DATE)
BEGIN
    SELECT p.`category`, COUNT(*) AS `order_count`, SUM(o.`total_amount`) AS `total_amount`
    FROM `orders` o
    JOIN `products` p ON p.`product_id` = o.`product_id`
    WHERE (p_from IS NULL OR o.`order_date` >= p_from)
      AND (p_to IS NULL OR o.`order_date` <= p_to)
    GROUP BY p.`category`
    ORDER BY p.`category`;
END$$
DELIMITER ;
