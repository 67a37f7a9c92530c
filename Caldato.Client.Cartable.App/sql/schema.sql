-- Outside-owned schema the program reads and writes (transaction management, identity store,
-- client configuration), in the form the EF mappings of 007 expect. Idempotent: apply it to the
-- database the TransactionManagement, Identity and ClientConfiguration connection strings name,
--   mysql -h127.0.0.1 -ubackend -pbackend cartable < sql/schema.sql
-- Epoch columns (orders.timestamp, orders.registration_time, outbox.timestamp,
-- statement_turnovers.voucherDate_unixts) hold Unix milliseconds.

-- Transaction management

CREATE TABLE IF NOT EXISTS `orders` (
    `id` varchar(40) NOT NULL,
    `tracking_id` varchar(40) NULL,
    `client_id` varchar(100) NULL,
    `name` varchar(255) NULL,
    `description` varchar(400) NULL,
    `source_iban` varchar(50) NULL,
    `destination_iban` varchar(50) NULL,
    `amount` decimal(18) NULL,
    `number_of_transactions` int(11) NULL,
    `registration_time` bigint(20) NULL,
    `kartable_id` int(11) NULL,
    `assigned_users` varchar(2000) NULL,
    `execution_result` varchar(4000) NULL,
    `status_id` int(11) NOT NULL,
    `timestamp` bigint(20) NOT NULL,
    `wage` bigint(20) NULL,
    `reference_number` varchar(50) NULL,
    `rtgs_wage` int(11) NULL,
    `ach_wage` int(11) NULL,
    `normal_wage` int(11) NULL,
    `rtgs_trx_count` int(11) NULL,
    `ach_trx_count` int(11) NULL,
    `normal_trx_count` int(11) NULL,
    `device` varchar(10) NULL,
    `tariff_wage` bigint(20) NULL,
    -- Not mapped on Order; read through VW_ORDERS only.
    `run_on` datetime NULL,
    `run_type` enum('INSTANT','ON_SCHEDULE') NOT NULL DEFAULT 'INSTANT',
    PRIMARY KEY (`id`),
    INDEX `idx_client` (`client_id`),
    INDEX `idx_dest` (`destination_iban`),
    INDEX `idx_id` (`id`),
    INDEX `idx_source` (`source_iban`),
    INDEX `idx_status` (`status_id`)
) CHARACTER SET utf8 COLLATE utf8_general_ci;

CREATE TABLE IF NOT EXISTS `order_events` (
    `Id` varchar(50) NOT NULL,
    `reference_id` varchar(50) NULL,
    `event_message` varchar(255) NULL,
    `event_type` varchar(100) NULL,
    `handler` varchar(255) NULL,
    `event_data` varchar(2000) NULL,
    `event_time` bigint(20) NULL,
    `appendix` varchar(2000) NULL,
    PRIMARY KEY (`Id`),
    INDEX `IDX_ref` (`reference_id`)
) CHARACTER SET utf8 COLLATE utf8_general_ci;

CREATE TABLE IF NOT EXISTS `outbox` (
    `id` varchar(30) NOT NULL,
    `order_id` varchar(40) NOT NULL,
    `tracking_id` varchar(40) NOT NULL,
    `source_iban` varchar(30) NOT NULL,
    `destination_iban` varchar(30) NOT NULL,
    `destination_account_owner` varchar(100) NOT NULL,
    `amount` decimal(18) NOT NULL,
    `description` varchar(300) NULL,
    `status` int(11) NOT NULL,
    `timestamp` bigint(20) NOT NULL,
    `is_succeed` tinyint(1) NULL,
    `last_update` datetime NULL,
    `message` varchar(1000) NULL,
    `reference_number` varchar(255) NULL,
    `processor` varchar(50) NULL,
    `payment_number` varchar(50) NULL,
    `reason_code` char(4) NULL,
    `reason_description` varchar(255) NULL,
    `payment_type` varchar(30) NULL,
    `processor_version` char(3) NULL,
    `client_id` varchar(50) NULL,
    `wage` bigint(20) NULL,
    PRIMARY KEY (`id`),
    INDEX `IDX_ORDERID` (`order_id`),
    INDEX `idx_clientId` (`client_id`),
    INDEX `idx_dest` (`destination_iban`),
    INDEX `idx_source` (`source_iban`),
    INDEX `idx_status` (`status`)
) CHARACTER SET utf8 COLLATE utf8_general_ci;

CREATE TABLE IF NOT EXISTS `statement_turnovers` (
    `Id` bigint(20) NOT NULL AUTO_INCREMENT,
    `voucherDate` varchar(255) NULL,
    `voucherDescription` varchar(255) NULL,
    `amount` bigint(20) NULL,
    `turnoverType` int(11) NULL,
    `balance` bigint(20) NULL,
    `voucherBranchCode` varchar(255) NULL,
    `voucherBranchName` varchar(255) NULL,
    `referenceNumber` varchar(255) NULL,
    `iban` varchar(255) NULL,
    `articleDescription` varchar(255) NULL,
    `voucherDate_unixts` bigint(20) NULL,
    `voucherId` varchar(255) NULL,
    PRIMARY KEY (`Id`),
    INDEX `idx_amount` (`amount`),
    INDEX `idx_iban` (`iban`),
    UNIQUE INDEX `idx_voucherId` (`voucherId`)
) CHARACTER SET utf8 COLLATE utf8_general_ci;

CREATE TABLE IF NOT EXISTS `transaction_events` (
    `Id` varchar(50) NOT NULL,
    `reference_id` varchar(50) NULL,
    `event_message` varchar(255) NULL,
    `event_type` varchar(100) NULL,
    `handler` varchar(255) NULL,
    `event_data` varchar(2000) NULL,
    `event_time` bigint(20) NULL,
    `appendix` varchar(2000) NULL,
    `order_id` varchar(100) NULL,
    PRIMARY KEY (`Id`),
    INDEX `IDX_orderid` (`order_id`),
    INDEX `IDX_ref` (`reference_id`)
) CHARACTER SET utf8 COLLATE utf8_general_ci;

-- Identity store (snake_case, as the program maps it)

CREATE TABLE IF NOT EXISTS `users` (
    `id` varchar(255) NOT NULL,
    `user_name` longtext NULL,
    `email` longtext NULL,
    `lockout_enabled` tinyint(1) NOT NULL,
    `email_confirmed` tinyint(1) NOT NULL,
    `mobile_number` longtext NULL,
    `mobile_number_confirmed` tinyint(1) NOT NULL,
    `password_hash` longtext NULL,
    `security_stamp` longtext NULL,
    `normalized_user_name` longtext NULL,
    `normalized_email` longtext NULL,
    `national_code` longtext NULL,
    `lockout_end_date` datetime(6) NULL,
    `last_successfull_login` datetime(6) NULL,
    `multi_factor_authentication_enabled` tinyint(1) NOT NULL,
    `token_seed` longtext NULL,
    `access_failed_count` int NOT NULL,
    `first_name` longtext NULL,
    `last_name` longtext NULL,
    `logon_enabled` tinyint(1) NOT NULL,
    `status` longtext NULL,
    PRIMARY KEY (`id`)
) CHARACTER SET utf8mb4;

CREATE TABLE IF NOT EXISTS `user_claims` (
    `id` int NOT NULL AUTO_INCREMENT,
    `user_id` varchar(255) NULL,
    `claim_type` longtext NULL,
    `claim_value` longtext NULL,
    PRIMARY KEY (`id`),
    INDEX `ix_user_claims_user_id` (`user_id`),
    CONSTRAINT `fk_user_claims_users_user_id` FOREIGN KEY (`user_id`) REFERENCES `users` (`id`)
) CHARACTER SET utf8mb4;

-- Client configuration (IdentityServer4 entity shapes, snake_case)

CREATE TABLE IF NOT EXISTS `clients` (
    `id` int NOT NULL AUTO_INCREMENT,
    `enabled` tinyint(1) NOT NULL DEFAULT 1,
    `client_id` longtext NULL,
    `protocol_type` longtext NULL,
    `require_client_secret` tinyint(1) NOT NULL DEFAULT 1,
    `client_name` longtext NULL,
    `description` longtext NULL,
    `client_uri` longtext NULL,
    `logo_uri` longtext NULL,
    `require_consent` tinyint(1) NOT NULL DEFAULT 0,
    `allow_remember_consent` tinyint(1) NOT NULL DEFAULT 1,
    `always_include_user_claims_in_id_token` tinyint(1) NOT NULL DEFAULT 0,
    `require_pkce` tinyint(1) NOT NULL DEFAULT 0,
    `allow_plain_text_pkce` tinyint(1) NOT NULL DEFAULT 0,
    `allow_access_tokens_via_browser` tinyint(1) NOT NULL DEFAULT 0,
    `front_channel_logout_uri` longtext NULL,
    `front_channel_logout_session_required` tinyint(1) NOT NULL DEFAULT 1,
    `back_channel_logout_uri` longtext NULL,
    `back_channel_logout_session_required` tinyint(1) NOT NULL DEFAULT 1,
    `allow_offline_access` tinyint(1) NOT NULL DEFAULT 0,
    `identity_token_lifetime` int NOT NULL DEFAULT 300,
    `access_token_lifetime` int NOT NULL DEFAULT 3600,
    `authorization_code_lifetime` int NOT NULL DEFAULT 300,
    `consent_lifetime` int NULL,
    `absolute_refresh_token_lifetime` int NOT NULL DEFAULT 2592000,
    `sliding_refresh_token_lifetime` int NOT NULL DEFAULT 1296000,
    `refresh_token_usage` int NOT NULL DEFAULT 1,
    `update_access_token_claims_on_refresh` tinyint(1) NOT NULL DEFAULT 0,
    `refresh_token_expiration` int NOT NULL DEFAULT 1,
    `access_token_type` int NOT NULL DEFAULT 0,
    `enable_local_login` tinyint(1) NOT NULL DEFAULT 1,
    `include_jwt_id` tinyint(1) NOT NULL DEFAULT 0,
    `always_send_client_claims` tinyint(1) NOT NULL DEFAULT 0,
    `client_claims_prefix` longtext NULL,
    `pair_wise_subject_salt` longtext NULL,
    `created` datetime(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6),
    `updated` datetime(6) NULL,
    `last_accessed` datetime(6) NULL,
    `user_sso_lifetime` int NULL,
    `user_code_type` longtext NULL,
    `device_code_lifetime` int NOT NULL DEFAULT 300,
    `non_editable` tinyint(1) NOT NULL DEFAULT 0,
    PRIMARY KEY (`id`)
) CHARACTER SET utf8mb4;

CREATE TABLE IF NOT EXISTS `client_claim` (
    `id` int NOT NULL AUTO_INCREMENT,
    `type` longtext NULL,
    `value` longtext NULL,
    `client_id` int NOT NULL,
    PRIMARY KEY (`id`),
    INDEX `ix_client_claim_client_id` (`client_id`),
    CONSTRAINT `fk_client_claim_clients_client_id` FOREIGN KEY (`client_id`) REFERENCES `clients` (`id`) ON DELETE CASCADE
) CHARACTER SET utf8mb4;

CREATE TABLE IF NOT EXISTS `client_property` (
    `id` int NOT NULL AUTO_INCREMENT,
    `client_id` int NOT NULL,
    `key` longtext NULL,
    `value` longtext NULL,
    PRIMARY KEY (`id`),
    INDEX `ix_client_property_client_id` (`client_id`),
    CONSTRAINT `fk_client_property_clients_client_id` FOREIGN KEY (`client_id`) REFERENCES `clients` (`id`) ON DELETE CASCADE
) CHARACTER SET utf8mb4;

CREATE TABLE IF NOT EXISTS `client_secret` (
    `id` int NOT NULL AUTO_INCREMENT,
    `client_id` int NOT NULL,
    `description` longtext NULL,
    `value` longtext NULL,
    `expiration` datetime(6) NULL,
    `type` longtext NULL,
    `created` datetime(6) NOT NULL DEFAULT CURRENT_TIMESTAMP(6),
    PRIMARY KEY (`id`),
    INDEX `ix_client_secret_client_id` (`client_id`),
    CONSTRAINT `fk_client_secret_clients_client_id` FOREIGN KEY (`client_id`) REFERENCES `clients` (`id`) ON DELETE CASCADE
) CHARACTER SET utf8mb4;

-- Views

-- Solar Hijri date 'yyyy/MM/dd' of a date (33-year cycle arithmetic on days since 1600-01-01).
CREATE OR REPLACE FUNCTION persian_date(d DATETIME) RETURNS CHAR(10) CHARACTER SET utf8 DETERMINISTIC
RETURN (SELECT CONCAT(y, '/', LPAD(IF(doy < 186, doy DIV 31, (doy - 186) DIV 30 + 6) + 1, 2, '0'), '/', LPAD(IF(doy < 186, doy MOD 31, (doy - 186) MOD 30) + 1, 2, '0'))
        FROM (SELECT 979 + 33 * (n DIV 12053) + 4 * (n MOD 12053 DIV 1461) + IF(r >= 366, (r - 1) DIV 365, 0) AS y, IF(r >= 366, (r - 1) MOD 365, r) AS doy
              FROM (SELECT n, n MOD 12053 MOD 1461 AS r FROM (SELECT DATEDIFF(d, '1600-01-01') - 79 AS n) a) b) c);

CREATE OR REPLACE VIEW `VW_TRANSACTIONS` AS
SELECT o.`id`, o.`order_id`, o.`client_id`, c.`client_name`, o.`tracking_id`, o.`source_iban`, o.`destination_iban`,
       o.`destination_account_owner`, o.`amount`, o.`description`, o.`status` AS `StatusCode`,
       CASE WHEN o.`status` IN (32, 35) THEN 'موفق'
            WHEN o.`status` = 37 THEN 'اصلاحی'
            WHEN o.`status` IN (33, 36, 38, 39, 40) THEN 'ناموفق'
            ELSE 'در حال پردازش' END AS `Status`,
       FROM_UNIXTIME(o.`timestamp` / 1000) AS `TIMESTAMP`, persian_date(FROM_UNIXTIME(o.`timestamp` / 1000)) AS `persian_date`,
       CAST(IFNULL(o.`is_succeed`, 0) AS SIGNED) AS `is_succeed`, o.`message`, o.`reference_number`, o.`processor`,
       o.`reason_code`, o.`reason_description`, o.`payment_number`, o.`last_update`, o.`wage`
FROM `outbox` o
LEFT JOIN `clients` c ON c.`client_id` = o.`client_id`;

CREATE OR REPLACE VIEW `VW_ORDERS` AS
SELECT r.`id`, r.`tracking_id`, r.`client_id`, c.`client_name`, r.`name`, r.`description`, r.`source_iban`, r.`destination_iban`,
       r.`number_of_transactions`, r.`amount`, FROM_UNIXTIME(r.`registration_time` / 1000) AS `registration_time`,
       r.`kartable_id`, r.`assigned_users`, r.`execution_result`, r.`status_id`,
       CASE r.`status_id` WHEN 0 THEN 'ثبت شده' WHEN 2 THEN 'بارگذاری شده' WHEN 8 THEN 'در انتظار تایید'
            WHEN 10 THEN 'تایید شده' WHEN 100 THEN 'لغو شده' ELSE 'در حال پردازش' END AS `status`,
       FROM_UNIXTIME(r.`timestamp` / 1000) AS `timestamp`, persian_date(FROM_UNIXTIME(r.`timestamp` / 1000)) AS `persian_date`,
       r.`wage`, r.`tariff_wage`, r.`rtgs_wage`, r.`ach_wage`, r.`normal_wage`, r.`reference_number`, r.`device`,
       r.`run_on`, r.`run_type`
FROM `orders` r
LEFT JOIN `clients` c ON c.`client_id` = r.`client_id`;

CREATE OR REPLACE VIEW `VW_ORDERS_STATS` AS
SELECT v.`id`, v.`name`, v.`client_id`, v.`client_name`, v.`status_id`, v.`status`, v.`description`, v.`source_iban`,
       IFNULL(v.`number_of_transactions`, 0) AS `number_of_transactions`, v.`amount`, IFNULL(v.`wage`, 0) AS `wage`,
       IFNULL(v.`rtgs_wage`, 0) AS `rtgs_wage`, IFNULL(v.`ach_wage`, 0) AS `ach_wage`, IFNULL(v.`normal_wage`, 0) AS `normal_wage`,
       IFNULL(r.`rtgs_trx_count`, 0) AS `rtgs_trx_count`, IFNULL(r.`ach_trx_count`, 0) AS `ach_trx_count`,
       IFNULL(r.`normal_trx_count`, 0) AS `normal_trx_count`, v.`registration_time`,
       persian_date(v.`registration_time`) AS `persian_date_year`
FROM `VW_ORDERS` v
JOIN `orders` r ON r.`id` = v.`id`;

CREATE OR REPLACE VIEW `VW_ORDERS_DETAILS_STATS` AS
SELECT t.`order_id`, t.`StatusCode` AS `status_id`, COUNT(*) AS `trx_count`, t.`Status` AS `status`
FROM `VW_TRANSACTIONS` t
GROUP BY t.`order_id`, t.`StatusCode`, t.`Status`;

CREATE OR REPLACE VIEW `VW_ACC_STATEMENT` AS
SELECT t.`Id`, FROM_UNIXTIME(t.`voucherDate_unixts` / 1000) AS `voucherDate`, t.`voucherDescription`,
       t.`amount` AS `transaction_amount`,
       -- turnoverType 1 is a credit, any other a debit.
       IF(t.`turnoverType` = 1, t.`amount`, 0) AS `creditAmount`, IF(t.`turnoverType` = 1, 0, t.`amount`) AS `debitAmount`,
       t.`turnoverType`, t.`balance`, t.`voucherBranchCode`, t.`voucherBranchName`, t.`referenceNumber`, t.`iban`,
       t.`articleDescription`, t.`voucherDate_unixts`, t.`voucherId`
FROM `statement_turnovers` t;
