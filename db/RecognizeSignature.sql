CREATE TABLE Person (
	Id int IDENTITY(1,1) PRIMARY KEY,
	EGN nvarchar(10),
	F_name nvarchar(50),
	S_name nvarchar(50),
	L_name nvarchar(50),
	Sex int
);

CREATE TABLE Signature (
	Id int IDENTITY(1,1) PRIMARY KEY,
	Distance float,
	Angle float,
	DispersiaX float,
	DispersiaY float,
	DispersiaP float,
	SignBinary nvarchar(max),
	Id_Person int,
	NumberStrokes int,
	NumberPixels int,
	Width int,
	Length float,
	Complexity float,
	Kind int
);
