-- Stand-in for the Panel32 SQL Server (not the real server), for running the program's
-- SqlClient code on machines without SQL Server. SQLite schema of the Panel32 tables and
-- columns that src/WelneTecDatabase.cs names, with SQL Server-like declared types (the
-- stand-in reports each column to SqlClient by its declared type). Text columns compare
-- without regard to case, as under SQL Server's default collation. The fqID columns are not
-- here: the program adds them itself (ALTER TABLE X ADD fqID varchar(40)).
-- Each "INTEGER PRIMARY KEY" id is numbered by the database and is reported as int.

CREATE TABLE Vendor (
    VENDOR_ID   INTEGER PRIMARY KEY,
    NAME        varchar(40) COLLATE NOCASE,
    ACCNO       varchar(20) COLLATE NOCASE,
    DISCOUNT    decimal(18,4),
    ACCOUNT     varchar(10) COLLATE NOCASE,
    VENDOR_ABN  varchar(20) COLLATE NOCASE,
    Street      varchar(60) COLLATE NOCASE,
    Suburb      varchar(60) COLLATE NOCASE,
    Phone       varchar(20) COLLATE NOCASE,
    Email       varchar(80) COLLATE NOCASE
);

CREATE TABLE Customer (
    CUST_ID     INTEGER PRIMARY KEY,
    NAME        varchar(35) COLLATE NOCASE,
    FIRSTNAME   varchar(35) COLLATE NOCASE,
    CUST_ABN    varchar(20) COLLATE NOCASE,
    ACCOUNT     varchar(10) COLLATE NOCASE,
    Street      varchar(60) COLLATE NOCASE,
    Suburb      varchar(60) COLLATE NOCASE,
    Phone_B     varchar(20) COLLATE NOCASE,
    Email       varchar(80) COLLATE NOCASE
);

CREATE TABLE Insurer (
    Insurer_ID        INTEGER PRIMARY KEY,
    NAME              varchar(40) COLLATE NOCASE,
    REPAIRER          varchar(20) COLLATE NOCASE,
    NEW_MU            decimal(18,4),
    ACCOUNT           varchar(10) COLLATE NOCASE,
    INSUR_ABN         varchar(20) COLLATE NOCASE,
    ARNIE             bit,
    PNET              bit,
    EXCESS_GST        bit,
    LABOURTYPE        varchar(10) COLLATE NOCASE,
    PANEL_CON1        decimal(18,4),
    PANEL_CON2        decimal(18,4),
    PAINT_CON         decimal(18,4),
    VERO_BRAND        varchar(20) COLLATE NOCASE,
    PDR_TYPE          int,
    AUTOPAINTLOADING  bit,
    QUOTEMETHOD       varchar(10) COLLATE NOCASE,
    MARKUPSECOND      decimal(18,4),
    MARKUPRECORE      decimal(18,4),
    MARKUPAFTERMARKET decimal(18,4),
    ECOM              bit,
    FGRATE            decimal(18,4),
    CRUSHRATE         decimal(18,4),
    CDRATE            decimal(18,4),
    MECHRATE          decimal(18,4),
    Street            varchar(60) COLLATE NOCASE,
    Suburb            varchar(60) COLLATE NOCASE,
    Phone             varchar(20) COLLATE NOCASE,
    Email             varchar(80) COLLATE NOCASE
);

CREATE TABLE GLACCT (
    ACCOUNT     varchar(10) COLLATE NOCASE PRIMARY KEY,
    NAME        varchar(40) COLLATE NOCASE
);

CREATE TABLE GLTRAN2 (
    GLTRAN2_ID  INTEGER PRIMARY KEY,
    TRAN_TYPE   varchar(10) COLLATE NOCASE,
    TRAN_NO     varchar(12) COLLATE NOCASE,
    TRAN_DATE   datetime,
    STATUS      varchar(10) COLLATE NOCASE,
    ACCOUNT     varchar(10) COLLATE NOCASE,
    DR          decimal(18,4),
    CR          decimal(18,4),
    REMARKS     varchar(30) COLLATE NOCASE,
    TRAN_KEY    varchar(20) COLLATE NOCASE,
    TRAN_CODE   varchar(10) COLLATE NOCASE
);

CREATE TABLE Uncleared (
    UNCLEARED_ID INTEGER PRIMARY KEY,
    TRAN_DATE   datetime,
    ACCOUNT     varchar(10) COLLATE NOCASE,
    DR          decimal(18,4),
    CR          decimal(18,4),
    REMARKS     varchar(40) COLLATE NOCASE,
    CLEARED     bit,
    CHEQUE      varchar(20) COLLATE NOCASE,
    BANKED      varchar(10) COLLATE NOCASE,
    TRAN_KEY    varchar(20) COLLATE NOCASE,
    TRAN_CODE   varchar(10) COLLATE NOCASE
);

CREATE TABLE Debtor (
    DEBTOR_ID   INTEGER PRIMARY KEY,
    INVNO       varchar(12) COLLATE NOCASE,
    INVDATE     datetime,
    INSURER_ID  int,
    CUST_ID     int,
    AMOUNT      decimal(18,4),
    GST_AMT     decimal(18,4),
    TOTALAMT    decimal(18,4),
    PANEL       decimal(18,4),
    PAINT       decimal(18,4),
    PARTS       decimal(18,4),
    MISC        decimal(18,4),
    EXTRA_CHG   decimal(18,4),
    REFERENCE   varchar(20) COLLATE NOCASE,
    ACCOUNT     varchar(10) COLLATE NOCASE,
    INVTYPE     varchar(2) COLLATE NOCASE,
    GST_PAID    datetime,
    INV_REMARK  varchar(255) COLLATE NOCASE,
    EXTACC      varchar(20) COLLATE NOCASE,
    EXPORTED    bit,
    CHANGED     bit,
    RR          decimal(18,4),
    RA          decimal(18,4),
    SUBL        decimal(18,4),
    FG          decimal(18,4),
    CRUSH       decimal(18,4),
    MECH        decimal(18,4),
    CD          decimal(18,4)
);

CREATE TABLE Debtor2 (
    DEBTOR2_ID  INTEGER PRIMARY KEY,
    INVNO       varchar(20) COLLATE NOCASE,
    SCRIPT      varchar(255) COLLATE NOCASE,
    ACCOUNT     varchar(10) COLLATE NOCASE,
    AMOUNT      decimal(18,4),
    GST_AMT     decimal(18,4),
    TOTALAMT    decimal(18,4),
    QTY         decimal(18,4)
);

CREATE TABLE DebtorPayment (
    RECEIPT_ID  INTEGER PRIMARY KEY,
    INVNO       varchar(20) COLLATE NOCASE,
    CUST_ID     int,
    INSURER_ID  int,
    PAID        decimal(18,4),
    PAYDATE     datetime,
    CHEQUE      varchar(20) COLLATE NOCASE,
    BANK_ACC    varchar(10) COLLATE NOCASE,
    FACTORING   smallint,
    GST_PAID    datetime,
    GST_AMT     decimal(18,4),
    GST_FREE    decimal(18,4)
);

CREATE TABLE Creditor (
    CREDITOR_ID INTEGER PRIMARY KEY,
    VENDOR_ID   int,
    INVNO       varchar(12) COLLATE NOCASE,
    INVDATE     datetime,
    ACCOUNT     varchar(10) COLLATE NOCASE,
    GST_PAID    datetime,
    ABN         varchar(20) COLLATE NOCASE,
    CAPITAL     bit,
    BAS         bit,
    DUE         datetime,
    GST_FREE    decimal(18,4),
    AMOUNT      decimal(18,4),
    GST_AMT     decimal(18,4),
    TOTALAMT    decimal(18,4),
    FACTORED    bit,
    REMARKS     varchar(60) COLLATE NOCASE,
    PARTSCHECK_PRTRTN_NO varchar(20) COLLATE NOCASE
);

CREATE TABLE Creditor2 (
    CREDITOR2_ID INTEGER PRIMARY KEY,
    CREDITOR_ID int,
    VENDOR_ID   int,
    INVNO       varchar(12) COLLATE NOCASE,
    DESCRIPT    varchar(40) COLLATE NOCASE,
    ACCOUNT     varchar(10) COLLATE NOCASE,
    AMOUNT      decimal(18,4),
    GST_AMT     decimal(18,4),
    TOTALAMT    decimal(18,4),
    GST_FREE    decimal(18,4)
);

CREATE TABLE CreditorPayment (
    PAYMENT_ID  INTEGER PRIMARY KEY,
    CREDITOR_ID int,
    VENDOR_ID   int,
    INVNO       varchar(12) COLLATE NOCASE,
    PAID        decimal(18,4),
    PAYDATE     datetime,
    CHEQUE      varchar(20) COLLATE NOCASE,
    BANK_ACC    varchar(10) COLLATE NOCASE,
    REF_NO      varchar(10) COLLATE NOCASE,
    TAX_WH      decimal(18,4),
    FACTORING   smallint,
    GST_PAID    datetime,
    GST_AMT     decimal(18,4),
    GST_FREE    decimal(18,4),
    WH_PAID     datetime
);

CREATE TABLE CRRETURN (
    CRRETURN_ID INTEGER PRIMARY KEY,
    CRNO        varchar(20) COLLATE NOCASE,
    CRDATE      datetime,
    RECDATE     datetime,
    RET         varchar(20) COLLATE NOCASE,
    ACCOUNT     varchar(10) COLLATE NOCASE,
    TOTALAMT    decimal(18,4),
    GST_AMT     decimal(18,4),
    AMOUNT      decimal(18,4),
    SCRIPT      varchar(255) COLLATE NOCASE,
    PARTNO      varchar(30) COLLATE NOCASE,
    QTYCRED     decimal(18,4),
    PARTSCHECK_PRTRTN_NO varchar(20) COLLATE NOCASE,
    Vendor_ID   int
);
