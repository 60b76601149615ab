-- SQL Server database of AuditDataEntities (see AuditDataModel.ssdl): the audit setup tables,
-- the table the procedure writes, and Usp_InsertAuditTrailTransaction.
CREATE TABLE dbo.[Schema] (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, SchemaName nvarchar(128) NULL, Description nvarchar(500) NULL);
CREATE TABLE dbo.[Table] (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, TabelName nvarchar(128) NULL);
CREATE TABLE dbo.SchemaTable (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SchemaId bigint NULL CONSTRAINT FK_SchemaTable_Schema REFERENCES dbo.[Schema](ID),
    TabelId bigint NULL CONSTRAINT FK_SchemaTable_Table REFERENCES dbo.[Table](ID));
CREATE TABLE dbo.TableColumn (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TabelId bigint NULL CONSTRAINT FK_TableColumn_Table REFERENCES dbo.[Table](ID),
    ColumnName nvarchar(128) NULL);
CREATE TABLE dbo.AuditTrailTransaction (ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SchemaName nvarchar(128) NULL,
    TransactionId uniqueidentifier NULL,
    TransactionById bigint NULL,
    TransactionBy nvarchar(256) NULL,
    TransactionTypeId int NULL,
    TableName nvarchar(128) NULL,
    ColumnName nvarchar(128) NULL,
    ColumnOrginValue nvarchar(max) NULL,
    ColumnNewValue nvarchar(max) NULL,
    RecordID nvarchar(128) NULL,
    TransactionDate datetime NULL,
    EntityId bigint NULL);
GO
CREATE PROCEDURE dbo.Usp_InsertAuditTrailTransaction
    @SchemaName nvarchar(128),
    @TransactionId uniqueidentifier,
    @TransactionById bigint,
    @TransactionBy nvarchar(256),
    @TransactionTypeId int,
    @TableName nvarchar(128),
    @ColumnName nvarchar(128),
    @ColumnOrginValue nvarchar(max),
    @ColumnNewValue nvarchar(max),
    @RecordID nvarchar(128),
    @TransactionDate datetime,
    @EntityId bigint
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.AuditTrailTransaction (SchemaName, TransactionId, TransactionById, TransactionBy, TransactionTypeId, TableName, ColumnName, ColumnOrginValue, ColumnNewValue, RecordID, TransactionDate, EntityId)
    VALUES (@SchemaName, @TransactionId, @TransactionById, @TransactionBy, @TransactionTypeId, @TableName, @ColumnName, @ColumnOrginValue, @ColumnNewValue, @RecordID, @TransactionDate, @EntityId);
END
GO
