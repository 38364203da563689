-- The tables that DBservices reads and writes (T-SQL for SQL Server)
CREATE TABLE personTblNew (
    id INT IDENTITY(1,1) PRIMARY KEY,
    name NVARCHAR(50),
    familyName NVARCHAR(50),
    age FLOAT,
    height FLOAT,
    gender NVARCHAR(10),
    address NVARCHAR(100),
    img NVARCHAR(500),
    active INT,
    premium INT,
    phone NVARCHAR(20),
    username NVARCHAR(50) UNIQUE,
    password NVARCHAR(50)
);

CREATE TABLE hobbiesNew (
    hob_id INT PRIMARY KEY,
    hob_name NVARCHAR(50)
);

CREATE TABLE hobbieForUserNew (
    id INT,
    hob_id INT
);

INSERT INTO hobbiesNew (hob_id, hob_name) VALUES (1, 'Reading'), (2, 'Cooking'), (3, 'Hiking'), (4, 'Painting'), (5, 'Chess');
