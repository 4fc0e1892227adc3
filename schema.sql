-- The dependencyDB schema in PostgreSQL's dialect, standing in for the SQL Server database.
CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE dbo.Credentials (
    CredentialsId serial PRIMARY KEY,
    FirstName varchar(50) NOT NULL,
    SecondName varchar(50) NOT NULL,
    Address1 varchar(50) NOT NULL,
    Address2 varchar(50),
    DOB date NOT NULL,
    Archived boolean NOT NULL
);

CREATE FUNCTION SelectCredentialsWithinDOBRange(startDate timestamp, endDate timestamp)
RETURNS TABLE (id int, firstName varchar, secondName varchar, address varchar, dob date)
LANGUAGE sql AS $$
    SELECT CredentialsId, FirstName, SecondName, Address1, DOB FROM dbo.Credentials
    WHERE DOB BETWEEN startDate AND endDate
$$;

-- SqlDependency (stubs/SqlClient) listens on this channel; the payload is the operation.
CREATE FUNCTION dbo.NotifyCredentialsChanged() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    PERFORM pg_notify('sqldependency', TG_OP);
    RETURN NULL;
END
$$;

CREATE TRIGGER CredentialsChanged AFTER INSERT OR UPDATE OR DELETE ON dbo.Credentials
FOR EACH STATEMENT EXECUTE FUNCTION dbo.NotifyCredentialsChanged();
