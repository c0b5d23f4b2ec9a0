-- EQQDemo (MySQL / MariaDB): the demo database that saved queries run on.
-- The installer runs this file as the server administrator on a connection to database "sys".

-- MySql.Data (the installer's client) fails on statements that leave notes (DROP ... IF EXISTS of a missing object):
SET SESSION sql_notes = 0;
DROP DATABASE IF EXISTS `EQQDemo`;
CREATE DATABASE `EQQDemo` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE `EQQDemo`;

CREATE TABLE `customers` (
    `customer_id`   int NOT NULL AUTO_INCREMENT,
    `customer_name` varchar(100) NOT NULL,
    `city`          varchar(60),
    `country`       varchar(60),
    `email`         varchar(120),
    `created_date`  date NOT NULL,
    PRIMARY KEY (`customer_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `products` (
    `product_id`   int NOT NULL AUTO_INCREMENT,
    `product_name` varchar(100) NOT NULL,
    `category`     varchar(60) NOT NULL,
    `unit_price`   decimal(10,2) NOT NULL,
    PRIMARY KEY (`product_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE `orders` (
    `order_id`     int NOT NULL AUTO_INCREMENT,
    `customer_id`  int NOT NULL,
    `product_id`   int NOT NULL,
    `quantity`     int NOT NULL,
    `order_date`   date NOT NULL,
    `total_amount` decimal(12,2) NOT NULL,
    PRIMARY KEY (`order_id`),
    CONSTRAINT `FK_orders_customer_id` FOREIGN KEY (`customer_id`) REFERENCES `customers` (`customer_id`),
    CONSTRAINT `FK_orders_product_id` FOREIGN KEY (`product_id`) REFERENCES `products` (`product_id`)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

INSERT INTO `customers` (`customer_id`, `customer_name`, `city`, `country`, `email`, `created_date`) VALUES
(1, 'Alder Trading', 'Berlin', 'Germany', 'info@alder.example', '2025-01-05'),
(2, 'Birch Foods', 'Lyon', 'France', 'sales@birch.example', '2025-01-19'),
(3, 'Cedar Supplies', 'Leeds', 'United Kingdom', 'office@cedar.example', '2025-02-02'),
(4, 'Dogwood Retail', 'Porto', 'Portugal', 'hello@dogwood.example', '2025-02-14'),
(5, 'Elm Outfitters', 'Graz', 'Austria', 'team@elm.example', '2025-03-01'),
(6, 'Fir Logistics', 'Ghent', 'Belgium', 'ops@fir.example', '2025-03-22'),
(7, 'Ginkgo Market', 'Turin', 'Italy', 'shop@ginkgo.example', '2025-04-09'),
(8, 'Hazel Works', 'Bergen', 'Norway', 'mail@hazel.example', '2025-04-30'),
(9, 'Ivy Boutique', 'Cork', 'Ireland', 'ivy@ivy.example', '2025-05-17'),
(10, 'Juniper Tools', 'Malmo', 'Sweden', 'contact@juniper.example', '2025-06-03');

INSERT INTO `products` (`product_id`, `product_name`, `category`, `unit_price`) VALUES
(1, 'Desk Lamp', 'Furniture', 39.90),
(2, 'Office Chair', 'Furniture', 189.00),
(3, 'Notebook A5', 'Stationery', 4.50),
(4, 'Ballpoint Pen Box', 'Stationery', 9.90),
(5, 'USB-C Hub', 'Electronics', 49.00),
(6, 'Wireless Mouse', 'Electronics', 24.90),
(7, 'Monitor 27in', 'Electronics', 259.00),
(8, 'Paper Ream', 'Stationery', 6.20),
(9, 'Standing Desk', 'Furniture', 499.00),
(10, 'Headset', 'Electronics', 79.00);

INSERT INTO `orders` (`order_id`, `customer_id`, `product_id`, `quantity`, `order_date`, `total_amount`) VALUES
(1, 1, 2, 4, '2025-07-01', 756.00),
(2, 2, 3, 50, '2025-07-03', 225.00),
(3, 3, 7, 2, '2025-07-08', 518.00),
(4, 4, 1, 6, '2025-07-12', 239.40),
(5, 5, 5, 3, '2025-07-15', 147.00),
(6, 6, 8, 40, '2025-07-21', 248.00),
(7, 7, 9, 1, '2025-08-02', 499.00),
(8, 8, 6, 10, '2025-08-09', 249.00),
(9, 9, 4, 12, '2025-08-16', 118.80),
(10, 10, 10, 5, '2025-08-23', 395.00),
(11, 1, 5, 2, '2025-09-01', 98.00),
(12, 3, 3, 100, '2025-09-05', 450.00);
