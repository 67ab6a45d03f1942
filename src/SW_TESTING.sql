CREATE DATABASE IF NOT EXISTS SW_TESTING;
USE SW_TESTING;
CREATE TABLE IF NOT EXISTS TestResults (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ResultDate DATETIME, ClientID INT, Result VARCHAR(5), ClientVersion VARCHAR(32), ConnectionType INT,
    AmbientTemperature VARCHAR(32), BatteryVoltage VARCHAR(32), RobotType INT, RobotModelID INT, RobotBrandID INT,
    RobotConfiguration INT, RobotSerialNumber VARCHAR(64), MainboardSerial VARCHAR(64), SoftwareVersionRelease INT,
    SoftwareVersionTest INT, MonitorSoftwareVersionRelease INT, MonitorSoftwareVersionTest INT, UISoftwareVersion INT,
    BLESoftwareVersion INT
);
CREATE TABLE IF NOT EXISTS CommandResults (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ClientID INT, TestResultID INT REFERENCES TestResults (ID), CommandID INT, ResultID INT, CommandDate DATETIME,
    MeasuredResult VARCHAR(255)
);
CREATE TABLE IF NOT EXISTS BitResults (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ClientID INT, ResultDate DATETIME, RobotSerialNumber VARCHAR(64), BitTestID INT, Errors INT, Warnings INT,
    OutputValues VARCHAR(255)
);
CREATE USER IF NOT EXISTS 'sw_testing'@'localhost' IDENTIFIED BY 'sw_testing';
GRANT ALL ON SW_TESTING.* TO 'sw_testing'@'localhost';
