CREATE TABLE dbo.City (CityId INT PRIMARY KEY, CityName NVARCHAR(100));
CREATE TABLE dbo.PickupPoint (PickupPointId INT PRIMARY KEY, PostalCode NVARCHAR(10), CityId INT, Street NVARCHAR(100), House NVARCHAR(20));
CREATE TABLE dbo.[Order] (OrderId INT PRIMARY KEY, PickupPointId INT);
CREATE TABLE dbo.OrderItem (OrderId INT, Article NVARCHAR(50), PRIMARY KEY (OrderId, Article));
