-- Sample tables for the start and the tests: orders has two single-column foreign keys and one of two columns.
DROP TABLE IF EXISTS orders, customers, products, regions;
CREATE TABLE customers (id int PRIMARY KEY, code text);
CREATE TABLE products (id int PRIMARY KEY, sku text UNIQUE);
CREATE TABLE regions (code text, country text, PRIMARY KEY (code, country));
CREATE TABLE orders
(
	id int PRIMARY KEY,
	customer_id int,
	product_sku text,
	seller_id int,
	region_code text,
	region_country text,
	CONSTRAINT orders_customer_fk FOREIGN KEY (customer_id) REFERENCES customers (id),
	CONSTRAINT orders_product_fk FOREIGN KEY (product_sku) REFERENCES products (sku),
	CONSTRAINT orders_region_fk FOREIGN KEY (region_code, region_country) REFERENCES regions (code, country)
);
