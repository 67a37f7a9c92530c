#!/usr/bin/env bash
# Creates the program's databases and applies the outside-owned schema (tables and views the
# program reads but does not migrate). Safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."

for db in cartable cartable_workflow cartable_events cartable_settings cartable_iban cartable_notification; do
    mysql -h127.0.0.1 -ubackend -pbackend -e "CREATE DATABASE IF NOT EXISTS $db CHARACTER SET utf8mb4"
done
mysql -h127.0.0.1 -ubackend -pbackend cartable < Caldato.Client.Cartable.App/sql/schema.sql
