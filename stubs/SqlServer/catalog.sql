-- catalog.sql: what the SQL Server stand-in keeps in its PostgreSQL database, run at each start
-- (idempotent): schema dbo for the application's tables, schema sys for the stand-in's own objects:
-- the original spelling of names, T-SQL functions, an int-typed SUM, the + operator on strings,
-- and views answering sys.* and INFORMATION_SCHEMA questions.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
CREATE TABLE IF NOT EXISTS sys.names (lname text PRIMARY KEY, name text NOT NULL, kind text);
-- String columns compare as SQL Server's SQL_Latin1_General_CP1_CI_AS: case-insensitive,
-- accent-sensitive. LIKE and substring searches, which PostgreSQL 15 does not allow on such
-- a collation, use the deterministic "und-x-icu" instead.
CREATE COLLATION IF NOT EXISTS sys.ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);

CREATE OR REPLACE FUNCTION sys.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';
CREATE OR REPLACE FUNCTION sys.getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS $$SELECT now() AT TIME ZONE 'utc'$$;
CREATE OR REPLACE FUNCTION sys.sysutcdatetime() RETURNS timestamp LANGUAGE sql STABLE AS $$SELECT now() AT TIME ZONE 'utc'$$;
CREATE OR REPLACE FUNCTION sys.newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';
CREATE OR REPLACE FUNCTION sys.newsequentialid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';
CREATE OR REPLACE FUNCTION sys.len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$SELECT length(rtrim($1, ' '))$$;
CREATE OR REPLACE FUNCTION sys.datalength(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT octet_length($1)';
CREATE OR REPLACE FUNCTION sys.datalength(bytea) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length($1)';
DROP FUNCTION IF EXISTS sys.charindex(text, text);
CREATE OR REPLACE FUNCTION sys.charindex(text, text, integer DEFAULT 1) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN p = 0 THEN 0 ELSE p + greatest($3, 1) - 1 END
  FROM strpos(lower(substr($2, greatest($3, 1))) COLLATE "und-x-icu", lower($1) COLLATE "und-x-icu") AS p $$;
CREATE OR REPLACE FUNCTION sys.replace(text, text, text) RETURNS text LANGUAGE sql IMMUTABLE AS
  'SELECT replace($1 COLLATE "und-x-icu", $2 COLLATE "und-x-icu", $3 COLLATE "und-x-icu")';
CREATE OR REPLACE FUNCTION sys.space(integer) RETURNS text LANGUAGE sql IMMUTABLE AS $$SELECT repeat(' ', $1)$$;
CREATE OR REPLACE FUNCTION sys.replicate(text, integer) RETURNS text LANGUAGE sql IMMUTABLE AS 'SELECT repeat($1, $2)';
CREATE OR REPLACE FUNCTION sys.iif(boolean, anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT CASE WHEN $1 THEN $2 ELSE $3 END';
CREATE OR REPLACE FUNCTION sys.square(double precision) RETURNS double precision LANGUAGE sql IMMUTABLE AS 'SELECT $1 * $1';
CREATE OR REPLACE FUNCTION sys.year(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT extract(year FROM $1)::int';
CREATE OR REPLACE FUNCTION sys.month(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT extract(month FROM $1)::int';
CREATE OR REPLACE FUNCTION sys.day(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT extract(day FROM $1)::int';

-- DATEADD/DATEDIFF/DATEPART: the stand-in passes the date part as a string.
CREATE OR REPLACE FUNCTION sys.dateunit(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE lower($1) WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
    WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month' WHEN 'dy' THEN 'dayofyear' WHEN 'y' THEN 'dayofyear' WHEN 'dd' THEN 'day'
    WHEN 'd' THEN 'day' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week' WHEN 'dw' THEN 'weekday' WHEN 'w' THEN 'weekday'
    WHEN 'hh' THEN 'hour' WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute' WHEN 'ss' THEN 'second' WHEN 's' THEN 'second'
    WHEN 'ms' THEN 'millisecond' ELSE lower($1) END $$;
CREATE OR REPLACE FUNCTION sys.dateadd(text, double precision, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $$
  SELECT $3 + CASE sys.dateunit($1) WHEN 'year' THEN $2::int * interval '1 year' WHEN 'quarter' THEN $2::int * interval '3 months'
    WHEN 'month' THEN $2::int * interval '1 month' WHEN 'week' THEN $2::int * interval '7 days' WHEN 'hour' THEN $2 * interval '1 hour'
    WHEN 'minute' THEN $2 * interval '1 minute' WHEN 'second' THEN $2 * interval '1 second'
    WHEN 'millisecond' THEN $2 * interval '1 millisecond' ELSE $2::int * interval '1 day' END $$;
CREATE OR REPLACE FUNCTION sys.datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE sys.dateunit($1)
    WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
    WHEN 'quarter' THEN (extract(year FROM $3) * 4 + extract(quarter FROM $3)) - (extract(year FROM $2) * 4 + extract(quarter FROM $2))
    WHEN 'month' THEN (extract(year FROM $3) * 12 + extract(month FROM $3)) - (extract(year FROM $2) * 12 + extract(month FROM $2))
    WHEN 'week' THEN (($3::date - extract(dow FROM $3)::int) - ($2::date - extract(dow FROM $2)::int)) / 7
    WHEN 'hour' THEN extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600
    WHEN 'minute' THEN extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2))
    WHEN 'millisecond' THEN extract(epoch FROM date_trunc('milliseconds', $3) - date_trunc('milliseconds', $2)) * 1000
    ELSE $3::date - $2::date END::int $$;
CREATE OR REPLACE FUNCTION sys.datepart(text, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE sys.dateunit($1) WHEN 'dayofyear' THEN extract(doy FROM $2) WHEN 'weekday' THEN extract(dow FROM $2) + 1
    WHEN 'millisecond' THEN floor(extract(milliseconds FROM $2))::int % 1000 WHEN 'second' THEN floor(extract(second FROM $2))
    ELSE date_part(sys.dateunit($1), $2) END::int $$;
CREATE OR REPLACE FUNCTION sys.datename(text, timestamp) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE sys.dateunit($1) WHEN 'month' THEN trim(to_char($2, 'Month')) WHEN 'weekday' THEN trim(to_char($2, 'Day'))
    ELSE sys.datepart($1, $2)::text END $$;

-- SCOPE_IDENTITY(): the last identity value made on this connection (each client has its own).
CREATE OR REPLACE FUNCTION sys.scope_identity() RETURNS numeric LANGUAGE plpgsql STABLE AS $$
BEGIN RETURN lastval(); EXCEPTION WHEN others THEN RETURN NULL; END $$;
CREATE OR REPLACE FUNCTION sys.resync_identity(t regclass) RETURNS void LANGUAGE plpgsql AS $$
DECLARE c text;
BEGIN
  SELECT attname INTO c FROM pg_attribute WHERE attrelid = t AND attidentity <> '';
  IF c IS NOT NULL THEN
    EXECUTE format('SELECT setval(pg_get_serial_sequence(%L, %L), COALESCE(max(%I), 0) + 1, false) FROM %s', t::text, c, c, t);
  END IF;
END $$;
CREATE OR REPLACE FUNCTION sys.rename_object(old text, new text) RETURNS void LANGUAGE plpgsql AS $$
DECLARE r regclass := to_regclass(old); c record; t record;
BEGIN
  IF r IS NOT NULL THEN
    SELECT relname, relkind, relnamespace::regnamespace AS ns INTO t FROM pg_class WHERE oid = r;
    IF t.relkind = 'i' THEN EXECUTE format('ALTER INDEX %s RENAME TO %I', r, new); RETURN; END IF;
    EXECUTE format('ALTER TABLE %s RENAME TO %I', r, new);
    -- the stand-in names indexes table_index: they follow the table
    FOR c IN SELECT i.relname FROM pg_index x JOIN pg_class i ON i.oid = x.indexrelid
             WHERE x.indrelid = r AND left(i.relname, length(t.relname) + 1) = t.relname || '_' LOOP
      EXECUTE format('ALTER INDEX %s.%I RENAME TO %I', t.ns, c.relname, new || substr(c.relname, length(t.relname) + 1));
    END LOOP;
    RETURN;
  END IF;
  SELECT conrelid::regclass AS t, conname INTO c FROM pg_constraint WHERE conname = trim(both '"' from old) LIMIT 1;
  IF FOUND THEN EXECUTE format('ALTER TABLE %s RENAME CONSTRAINT %I TO %I', c.t, c.conname, new); RETURN; END IF;
  RAISE EXCEPTION 'No item by the name of ''%'' could be found in the current database.', old;
END $$;

-- Catalog questions: OBJECT_ID('[dbo].[X]', 'U'), DB_ID, SERVERPROPERTY, COL_NAME.
CREATE OR REPLACE FUNCTION sys.object_id(name text, type text DEFAULT NULL) RETURNS integer LANGUAGE sql STABLE AS $$
  SELECT c.oid::int FROM pg_class c
  WHERE c.oid = to_regclass(lower(regexp_replace(regexp_replace(name, '^tempdb\.\.', 'pg_temp.'), '\[([^]]*)\]', '"\1"', 'g')))
    AND (type IS NULL OR CASE upper(trim(type)) WHEN 'U' THEN c.relkind IN ('r', 'p') WHEN 'V' THEN c.relkind = 'v' ELSE true END) $$;
CREATE OR REPLACE FUNCTION sys.db_id(name text DEFAULT NULL) RETURNS integer LANGUAGE sql STABLE AS
  'SELECT oid::int FROM pg_database WHERE lower(datname) = lower(coalesce($1, current_database()))';
CREATE OR REPLACE FUNCTION sys.db_name(id integer DEFAULT NULL) RETURNS text LANGUAGE sql STABLE AS
  'SELECT CASE WHEN $1 IS NULL THEN current_database()::text ELSE (SELECT datname::text FROM pg_database WHERE oid = $1) END';
CREATE OR REPLACE FUNCTION sys.schema_name() RETURNS text LANGUAGE sql STABLE AS $$SELECT 'dbo'::text$$;
CREATE OR REPLACE FUNCTION sys.suser_sname() RETURNS text LANGUAGE sql STABLE AS 'SELECT current_user::text';
CREATE OR REPLACE FUNCTION sys.serverproperty(text) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT CASE lower($1) WHEN 'engineedition' THEN '3' WHEN 'productversion' THEN '13.0.4001.0' WHEN 'productlevel' THEN 'SP1'
    WHEN 'edition' THEN 'Developer Edition (64-bit)' WHEN 'servername' THEN 'SQLSTANDIN' WHEN 'machinename' THEN 'SQLSTANDIN'
    WHEN 'collation' THEN 'SQL_Latin1_General_CP1_CI_AS' WHEN 'isfulltextinstalled' THEN '0' WHEN 'isintegratedsecurityonly' THEN '0'
    ELSE NULL END $$;
CREATE OR REPLACE FUNCTION sys.col_name(integer, integer) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT coalesce(n.name, a.attname::text) FROM pg_attribute a LEFT JOIN sys.names n ON n.lname = a.attname
  WHERE a.attrelid = $1 AND a.attnum = $2 $$;

-- SUM keeps the type of its argument as in T-SQL (int stays int).
CREATE OR REPLACE FUNCTION sys.tsum_i2(integer, smallint) RETURNS integer LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN $2 IS NULL THEN $1 ELSE coalesce($1, 0) + $2 END';
CREATE OR REPLACE AGGREGATE sys.tsum(smallint) (SFUNC = sys.tsum_i2, STYPE = integer);
CREATE OR REPLACE AGGREGATE sys.tsum(integer) (SFUNC = int4pl, STYPE = integer);
CREATE OR REPLACE AGGREGATE sys.tsum(bigint) (SFUNC = int8pl, STYPE = bigint);
CREATE OR REPLACE AGGREGATE sys.tsum(numeric) (SFUNC = numeric_add, STYPE = numeric);
CREATE OR REPLACE AGGREGATE sys.tsum(real) (SFUNC = float4pl, STYPE = real);
CREATE OR REPLACE AGGREGATE sys.tsum(double precision) (SFUNC = float8pl, STYPE = double precision);

-- 'a' + 'b' concatenates strings in T-SQL.
DO $$ BEGIN
  CREATE OPERATOR sys.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
EXCEPTION WHEN duplicate_function OR duplicate_object THEN NULL; END $$;

-- sys.* catalog views and INFORMATION_SCHEMA (written information_schema_x by the stand-in).
DROP VIEW IF EXISTS sys.databases, sys.objects, sys.tables, sys.views, sys.schemas, sys.columns, sys.default_constraints, sys.indexes,
  sys.information_schema_tables, sys.information_schema_columns, sys.information_schema_views;
CREATE VIEW sys.databases AS SELECT datname::varchar AS name, oid::int AS database_id,
  'SQL_Latin1_General_CP1_CI_AS'::varchar AS collation_name, 0::smallint AS state, 0::smallint AS is_read_committed_snapshot_on
  FROM pg_database WHERE NOT datistemplate;
CREATE VIEW sys.objects AS SELECT c.oid::int AS object_id, coalesce(n.name, c.relname::text)::varchar AS name,
  c.relnamespace::int AS schema_id, (CASE c.relkind WHEN 'v' THEN 'V' WHEN 'i' THEN 'IX' ELSE 'U' END)::varchar AS type,
  (CASE c.relkind WHEN 'v' THEN 'VIEW' WHEN 'i' THEN 'INDEX' ELSE 'USER_TABLE' END)::varchar AS type_desc, 0 AS parent_object_id
  FROM pg_class c LEFT JOIN sys.names n ON n.lname = c.relname
  WHERE c.relnamespace = (SELECT oid FROM pg_namespace WHERE nspname = 'dbo') AND c.relkind IN ('r', 'v', 'p');
CREATE VIEW sys.tables AS SELECT * FROM sys.objects WHERE type = 'U';
CREATE VIEW sys.views AS SELECT * FROM sys.objects WHERE type = 'V';
CREATE VIEW sys.schemas AS SELECT oid::int AS schema_id, nspname::varchar AS name FROM pg_namespace;
CREATE VIEW sys.columns AS SELECT a.attrelid::int AS object_id, coalesce(n.name, a.attname::text)::varchar AS name,
  a.attnum::int AS column_id, (NOT a.attnotnull)::int::smallint AS is_nullable, (a.attidentity <> '')::int::smallint AS is_identity
  FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid LEFT JOIN sys.names n ON n.lname = a.attname
  WHERE c.relnamespace = (SELECT oid FROM pg_namespace WHERE nspname = 'dbo') AND a.attnum > 0 AND NOT a.attisdropped;
-- Index names carry their table's name as a prefix here (see TSql.IndexName); the view takes it off.
CREATE VIEW sys.indexes AS SELECT i.indrelid::int AS object_id, substr(c.relname::text, length(t.relname::text) + 2)::varchar COLLATE sys.ci AS name
  FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid JOIN pg_class t ON t.oid = i.indrelid
  WHERE t.relnamespace = (SELECT oid FROM pg_namespace WHERE nspname = 'dbo') AND left(c.relname::text, length(t.relname::text) + 1) = t.relname::text || '_';
CREATE VIEW sys.default_constraints AS SELECT NULL::varchar AS name, 0 AS object_id, 0 AS parent_object_id, 0 AS parent_column_id WHERE false;
CREATE VIEW sys.information_schema_tables AS SELECT t.table_catalog::varchar AS table_catalog, t.table_schema::varchar AS table_schema,
  coalesce(n.name, t.table_name::text)::varchar AS table_name, (CASE t.table_type WHEN 'VIEW' THEN 'VIEW' ELSE 'BASE TABLE' END)::varchar AS table_type
  FROM information_schema.tables t LEFT JOIN sys.names n ON n.lname = t.table_name
  WHERE t.table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');
CREATE VIEW sys.information_schema_views AS SELECT * FROM sys.information_schema_tables WHERE table_type = 'VIEW';
CREATE VIEW sys.information_schema_columns AS SELECT c.table_catalog::varchar AS table_catalog, c.table_schema::varchar AS table_schema,
  coalesce(tn.name, c.table_name::text)::varchar AS table_name, coalesce(cn.name, c.column_name::text)::varchar AS column_name,
  c.ordinal_position::int AS ordinal_position, c.column_default::varchar AS column_default, c.is_nullable::varchar AS is_nullable,
  (CASE c.data_type WHEN 'integer' THEN 'int' WHEN 'character varying' THEN 'nvarchar' WHEN 'text' THEN 'nvarchar'
    WHEN 'timestamp without time zone' THEN 'datetime' WHEN 'numeric' THEN 'decimal' WHEN 'uuid' THEN 'uniqueidentifier'
    WHEN 'bytea' THEN 'varbinary' WHEN 'double precision' THEN 'float' WHEN 'smallint' THEN coalesce(cn.kind, 'bit')
    WHEN 'character' THEN 'nchar' ELSE c.data_type END)::varchar AS data_type,
  (CASE WHEN c.data_type = 'text' THEN -1 ELSE c.character_maximum_length END)::int AS character_maximum_length,
  c.numeric_precision::smallint AS numeric_precision, c.numeric_scale::int AS numeric_scale
  FROM information_schema.columns c LEFT JOIN sys.names tn ON tn.lname = c.table_name LEFT JOIN sys.names cn ON cn.lname = c.column_name
  WHERE c.table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');
