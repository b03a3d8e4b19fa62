-- OF database: market status, scrip master and orders of the bulk order entry page (PostgreSQL).
CREATE TABLE MarketStatus (
    SegmentId integer PRIMARY KEY,          -- (int)FT.MktSegmentId
    Status varchar(20) NOT NULL
);

CREATE TABLE ScripMaster (
    Token varchar(20) PRIMARY KEY,
    MarketSegment varchar(10) NOT NULL,
    InstrumentName varchar(10) NOT NULL,
    Symbol varchar(30) NOT NULL,
    Series varchar(10) NOT NULL DEFAULT '',
    ExpiryDate varchar(11) NOT NULL DEFAULT '',
    StrikePrice varchar(20) NOT NULL DEFAULT '',
    OptionType varchar(2) NOT NULL DEFAULT '',
    MarketLot integer NOT NULL,
    PriceTick integer NOT NULL,             -- in units of 1 / DecimalLocator
    DecimalLocator integer NOT NULL
);

CREATE TABLE Orders (
    OrderNo bigserial PRIMARY KEY,
    UserCode varchar(20) NOT NULL,
    MarketSegment varchar(10) NOT NULL,
    InstrumentName varchar(10) NOT NULL,
    Symbol varchar(30) NOT NULL,
    Series varchar(10) NOT NULL,
    ExpiryDate varchar(11) NOT NULL,
    StrikePrice varchar(20) NOT NULL,
    OptionType varchar(2) NOT NULL,
    ProductType varchar(20) NOT NULL,
    BuySell varchar(4) NOT NULL,
    OrderType varchar(6) NOT NULL,
    TotalQuantity varchar(12) NOT NULL,
    Price varchar(20) NOT NULL,
    DisclosedQuantity varchar(12) NOT NULL,
    TriggerPrice varchar(20) NOT NULL,
    Validity varchar(3) NOT NULL,
    Days varchar(4) NOT NULL,
    Token varchar(20) NOT NULL,
    Status varchar(20) NOT NULL,
    OrderTime timestamp NOT NULL DEFAULT now()
);

INSERT INTO MarketStatus (SegmentId, Status) VALUES
    (1, 'Open'), (2, 'Closed'), (3, 'Open'), (4, 'Open'), (5, 'Open'), (6, 'Open'), (7, 'Open'), (8, 'Open'), (9, 'Open'),
    (10, 'Open'), (11, 'Open'), (12, 'Open'), (13, 'Open'), (14, 'Open'), (15, 'Open'), (16, 'Open'), (17, 'Open');

INSERT INTO ScripMaster (Token, MarketSegment, InstrumentName, Symbol, Series, ExpiryDate, StrikePrice, OptionType, MarketLot, PriceTick, DecimalLocator) VALUES
    ('2885', 'NSE', 'EQ', 'RELIANCE', 'EQ', '', '', '', 1, 5, 100),
    ('1594', 'NSE', 'EQ', 'INFY', 'EQ', '', '', '', 1, 5, 100),
    ('11536', 'NSE', 'EQ', 'TCS', 'EQ', '', '', '', 1, 5, 100),
    ('35001', 'NSE', 'FUTIDX', 'NIFTY', 'XX', '31DEC2026', '', '', 75, 5, 100),
    ('35002', 'NSE', 'OPTIDX', 'NIFTY', 'XX', '31DEC2026', '24500', 'CE', 75, 5, 100),
    ('500325', 'BSE', 'EQ', 'RELIANCE', 'A', '', '', '', 1, 5, 100),
    ('500112', 'BSE', 'EQ', 'SBIN', 'A', '', '', '', 1, 5, 100),
    ('800001', 'BSE', 'FUTIDX', 'SENSEX', 'XX', '31DEC2026', '', '', 20, 5, 100),
    ('430001', 'MCX', 'FUTCOM', 'GOLD', '', '05FEB2027', '', '', 1, 100, 100);
