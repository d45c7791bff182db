-- What the site's queries take from SQL Server, given to PostgreSQL (run by start.sh on each start):
-- T-SQL's two-argument isnull, and bit columns compared with 0 or 1 (DelFlag=0).
CREATE OR REPLACE FUNCTION isnull(anyelement, anyelement) RETURNS anyelement
    AS 'SELECT coalesce($1, $2)' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION bool_eq_int(boolean, integer) RETURNS boolean
    AS 'SELECT $1 = ($2 <> 0)' LANGUAGE sql IMMUTABLE;
DO $$ BEGIN
    CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bool_eq_int);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;
