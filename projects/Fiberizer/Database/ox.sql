-- The local project database ox.sdf (SQLite; formerly SQL Server Compact), empty but for the local user and the
-- standard fibre and connectors. The build runs this script into Database/ox.sdf beside the program, which the first
-- run copies into the user's folder (CheckDatabaseAndReports). Tables, columns and keys are those EF6 maps the
-- entities of 003 to (OxDataContext): one TPH table file_Files told apart by Discriminator (the entity class name),
-- table names from PlatformAwareTableAttribute, GUIDs stored as 16-byte blobs (BinaryGUID=True).
-- Text compares and sorts case-insensitively (COLLATE NOCASE), and a NULL parent counts as one value in the unique
-- indexes (ifnull), as in SQL Server Compact. Foreign keys are enforced (connection string: foreign keys=True).

PRAGMA journal_mode = WAL;

CREATE TABLE [dbo_Accounts] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NULL,
    [CreationDate] datetime NOT NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [dbo_UserAccounts] (
    [Id] uniqueidentifier NOT NULL,
    [UserId] uniqueidentifier NOT NULL,
    [AccountId] uniqueidentifier NOT NULL,
    [RoleType] tinyint NOT NULL,
    [IsDefault] bit NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AccountId]) REFERENCES [dbo_Accounts] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([UserId]) REFERENCES [dbo_Users] ([UserId]) ON DELETE CASCADE);

CREATE TABLE [dbo_Users] (
    [UserId] uniqueidentifier NOT NULL,
    [UserName] nvarchar(255) COLLATE NOCASE NOT NULL,
    PRIMARY KEY ([UserId]));

CREATE TABLE [dbo_Cables] (
    [Id] uniqueidentifier NOT NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [dbo_DefaultReportTemplateBody] (
    [Id] uniqueidentifier NOT NULL,
    [Data] blob NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([Id]) REFERENCES [dbo_DefaultReportTemplate] ([Id]));

CREATE TABLE [dbo_DefaultReportTemplate] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NULL,
    [TemplateType] tinyint NOT NULL,
    [Version] nvarchar(16) COLLATE NOCASE NULL,
    [Locale] nvarchar(8) COLLATE NOCASE NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [file_Files] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NULL,
    [NameForNaturalSort] nvarchar(400) COLLATE NOCASE NULL,
    [AccountId] uniqueidentifier NOT NULL,
    [FilePath] nvarchar(800) COLLATE NOCASE NULL,
    [LastModified] datetime NOT NULL,
    [AddedDateTime] datetime NOT NULL,
    [ParentTagId] uniqueidentifier NULL,
    [UiParameters] nvarchar COLLATE NOCASE NULL,
    [ProtoCableId] uniqueidentifier NULL,
    [MpoIndex] int NULL,
    [OpticalModuleSerialNumber] nvarchar(255) COLLATE NOCASE NULL,
    [OtdrMainframeId] nvarchar(255) COLLATE NOCASE NULL,
    [NominalWaveLength] float NULL,
    [IsForeign] bit NULL,
    [GpsLatitude] float NULL,
    [GpsLongitude] float NULL,
    [CableId] uniqueidentifier NULL,
    [LocationId] uniqueidentifier NULL,
    [RouteId] uniqueidentifier NULL,
    [FiberNumber] int NULL,
    [InverseDirection] bit NULL,
    [Discriminator] nvarchar(128) COLLATE NOCASE NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AccountId]) REFERENCES [dbo_Accounts] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([ParentTagId]) REFERENCES [dbo_Tags] ([Id]),
    FOREIGN KEY ([ProtoCableId]) REFERENCES [dbo_ProtoCables] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([RouteId]) REFERENCES [rt_Routes] ([Id]));

CREATE TABLE [dbo_FileBodies] (
    [Id] uniqueidentifier NOT NULL,
    [LastModified] datetime NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([Id]) REFERENCES [file_Files] ([Id]) ON DELETE CASCADE);

CREATE TABLE [dbo_Relations] (
    [Id] uniqueidentifier NOT NULL,
    [Type] tinyint NOT NULL,
    [LeftFileId] uniqueidentifier NOT NULL,
    [RightFileId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([RightFileId]) REFERENCES [file_Files] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([LeftFileId]) REFERENCES [file_Files] ([Id]) ON DELETE CASCADE);

CREATE TABLE [dbo_Tags] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NULL,
    [NameForNaturalSort] nvarchar(400) COLLATE NOCASE NULL,
    [AccountId] uniqueidentifier NOT NULL,
    [TagPath] nvarchar(800) COLLATE NOCASE NULL,
    [ParentTag_Id] uniqueidentifier NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AccountId]) REFERENCES [dbo_Accounts] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([ParentTag_Id]) REFERENCES [dbo_Tags] ([Id]));

CREATE TABLE [dbo_ReportTemplate] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NULL,
    [AccountId] uniqueidentifier NOT NULL,
    [TemplateType] tinyint NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AccountId]) REFERENCES [dbo_Accounts] ([Id]) ON DELETE CASCADE);

CREATE TABLE [dbo_ReportTemplateBody] (
    [Id] uniqueidentifier NOT NULL,
    [Data] blob NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([Id]) REFERENCES [dbo_ReportTemplate] ([Id]));

CREATE TABLE [dbo_ProtoCables] (
    [Id] uniqueidentifier NOT NULL,
    [IsCable] bit NOT NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [rt_Routes] (
    [Id] uniqueidentifier NOT NULL,
    [NameA] nvarchar(255) COLLATE NOCASE NOT NULL,
    [NameB] nvarchar(255) COLLATE NOCASE NOT NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [dbo_RtuRouteConnections] (
    [RtuId] uniqueidentifier NOT NULL,
    [PortNumber] int NOT NULL,
    [RouteId] uniqueidentifier NOT NULL,
    [FiberNumber] int NULL,
    [InverseDirection] bit NOT NULL,
    PRIMARY KEY ([RtuId], [PortNumber]),
    FOREIGN KEY ([RouteId]) REFERENCES [rt_Routes] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([RtuId]) REFERENCES [dbo_Rtus] ([Id]) ON DELETE CASCADE);

CREATE TABLE [dbo_Rtus] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NULL,
    [Address] nvarchar(255) COLLATE NOCASE NULL,
    [PortsCount] int NULL,
    [IsMonitoringEnabled] bit NOT NULL,
    [MeasurementParameters] nvarchar COLLATE NOCASE NULL,
    [OpticalModuleSerialNumber] nvarchar(255) COLLATE NOCASE NULL,
    [MainframeId] nvarchar(255) COLLATE NOCASE NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AccountId]) REFERENCES [dbo_Accounts] ([Id]) ON DELETE CASCADE);

CREATE TABLE [dbo_RtuPorts] (
    [RtuId] uniqueidentifier NOT NULL,
    [PortNumber] int NOT NULL,
    [State] nvarchar(16) COLLATE NOCASE NULL,
    [Period] int NOT NULL,
    [LastSucceeded] datetime NULL,
    [LastFailed] datetime NULL,
    [BaseSorFileId] uniqueidentifier NULL,
    PRIMARY KEY ([RtuId], [PortNumber]),
    FOREIGN KEY ([RtuId]) REFERENCES [dbo_Rtus] ([Id]) ON DELETE CASCADE);

CREATE TABLE [rt_RouteTags] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NOT NULL,
    [AccountId] uniqueidentifier NOT NULL,
    [ParentTagId] uniqueidentifier NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([ParentTagId]) REFERENCES [rt_RouteTags] ([Id]));

CREATE TABLE [net_FiberParams] (
    [Id] uniqueidentifier NOT NULL,
    [FiberTypeId] uniqueidentifier NOT NULL,
    [Wavelength] float NOT NULL,
    [Attenuation] float NOT NULL,
    [BackscatterCoeff] float NOT NULL,
    [RefractiveIndex] float NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([FiberTypeId]) REFERENCES [net_FiberTypes] ([Id]) ON DELETE CASCADE);

CREATE TABLE [net_FiberTypes] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NOT NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [dbo_Filters] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NULL,
    [Body] nvarchar COLLATE NOCASE NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AccountId]) REFERENCES [dbo_Accounts] ([Id]) ON DELETE CASCADE);

CREATE TABLE [dbo_Locations] (
    [Id] uniqueidentifier NOT NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [net_Routes] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NULL,
    [RouteData] nvarchar COLLATE NOCASE NULL,
    [AdditionalData] nvarchar COLLATE NOCASE NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [net_OdfTypes] (
    [Id] uniqueidentifier NOT NULL,
    [Name] nvarchar(255) COLLATE NOCASE NOT NULL,
    [PortCount] int NOT NULL,
    [Connector] nvarchar(255) COLLATE NOCASE NULL,
    PRIMARY KEY ([Id]));

CREATE TABLE [dbo_Otdrs] (
    [Id] uniqueidentifier NOT NULL,
    [SupplierName] nvarchar(255) COLLATE NOCASE NULL,
    [OpticalModuleSerialNumber] nvarchar(255) COLLATE NOCASE NULL,
    [MainframeId] nvarchar(255) COLLATE NOCASE NULL,
    [MaxNumberOfSamplingPoints] int NULL,
    [Parameters] nvarchar(2048) COLLATE NOCASE NULL,
    [Lmaxs] nvarchar(1024) COLLATE NOCASE NULL,
    [Lress] nvarchar(1024) COLLATE NOCASE NULL,
    [Tps] nvarchar(1024) COLLATE NOCASE NULL,
    [DateOfPurchase] datetime NULL,
    [IsReal] bit NOT NULL,
    [RealOtdrTl1ServiceParameters] nvarchar COLLATE NOCASE NULL,
    [CheckPeriodInMonths] tinyint NOT NULL,
    [SoftwareVersion] nvarchar(255) COLLATE NOCASE NULL,
    [InnerFiberLengthInMeters] float NOT NULL,
    [AccountId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([AccountId]) REFERENCES [dbo_Accounts] ([Id]) ON DELETE CASCADE);

CREATE TABLE [dbo_StandardConnectors] (
    [Type] nvarchar(50) COLLATE NOCASE NOT NULL,
    [NumberOfOutputPorts] int NULL,
    [Parameters] nvarchar COLLATE NOCASE NULL,
    PRIMARY KEY ([Type]));

CREATE TABLE [dbo_StandardFibers] (
    [Type] nvarchar(50) COLLATE NOCASE NOT NULL,
    [Parameters] nvarchar COLLATE NOCASE NULL,
    PRIMARY KEY ([Type]));

CREATE TABLE [dbo_UserSettings] (
    [Id] uniqueidentifier NOT NULL,
    [DataXml] nvarchar COLLATE NOCASE NULL,
    [User_UserId] uniqueidentifier NULL,
    PRIMARY KEY ([Id]),
    FOREIGN KEY ([User_UserId]) REFERENCES [dbo_Users] ([UserId]));

CREATE TABLE [dbo_ReportTemplateFiles] (
    [ReportTemplate_Id] uniqueidentifier NOT NULL,
    [File_Id] uniqueidentifier NOT NULL,
    PRIMARY KEY ([ReportTemplate_Id], [File_Id]),
    FOREIGN KEY ([ReportTemplate_Id]) REFERENCES [dbo_ReportTemplate] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([File_Id]) REFERENCES [file_Files] ([Id]) ON DELETE CASCADE);

CREATE TABLE [rt_RouteTagRoutes] (
    [RouteTagId] uniqueidentifier NOT NULL,
    [RouteId] uniqueidentifier NOT NULL,
    PRIMARY KEY ([RouteTagId], [RouteId]),
    FOREIGN KEY ([RouteTagId]) REFERENCES [rt_RouteTags] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([RouteId]) REFERENCES [rt_Routes] ([Id]) ON DELETE CASCADE);

CREATE TABLE [dbo_FileDefaultReportTemplates] (
    [DefaultReportTemplate_Id] uniqueidentifier NOT NULL,
    [File_Id] uniqueidentifier NOT NULL,
    PRIMARY KEY ([DefaultReportTemplate_Id], [File_Id]),
    FOREIGN KEY ([DefaultReportTemplate_Id]) REFERENCES [dbo_DefaultReportTemplate] ([Id]) ON DELETE CASCADE,
    FOREIGN KEY ([File_Id]) REFERENCES [file_Files] ([Id]) ON DELETE CASCADE);

CREATE UNIQUE INDEX [IX_AccountAndFilePathAndParentTagIdUniqueIndex] ON [file_Files] ([AccountId], ifnull([ParentTagId], x''), [FilePath]);
CREATE UNIQUE INDEX [IX_AccountAndTagPathAndParentTagIdUniqueIndex] ON [dbo_Tags] ([AccountId], ifnull([ParentTag_Id], x''), [TagPath]);
CREATE UNIQUE INDEX [IX_ReportTemplateAccountIdAndNameUniqueIndex] ON [dbo_ReportTemplate] ([AccountId], [Name]);
CREATE UNIQUE INDEX [IX_RtuRouteConnection_RouteId] ON [dbo_RtuRouteConnections] ([RouteId]);

CREATE INDEX [IX_dbo_UserAccounts_AccountId] ON [dbo_UserAccounts] ([AccountId]);
CREATE INDEX [IX_dbo_UserAccounts_UserId] ON [dbo_UserAccounts] ([UserId]);
CREATE INDEX [IX_file_Files_ParentTagId] ON [file_Files] ([ParentTagId]);
CREATE INDEX [IX_file_Files_ProtoCableId] ON [file_Files] ([ProtoCableId]);
CREATE INDEX [IX_file_Files_RouteId] ON [file_Files] ([RouteId]);
CREATE INDEX [IX_dbo_Relations_RightFileId] ON [dbo_Relations] ([RightFileId]);
CREATE INDEX [IX_dbo_Relations_LeftFileId] ON [dbo_Relations] ([LeftFileId]);
CREATE INDEX [IX_dbo_Tags_ParentTag_Id] ON [dbo_Tags] ([ParentTag_Id]);
CREATE INDEX [IX_dbo_Rtus_AccountId] ON [dbo_Rtus] ([AccountId]);
CREATE INDEX [IX_rt_RouteTags_ParentTagId] ON [rt_RouteTags] ([ParentTagId]);
CREATE INDEX [IX_net_FiberParams_FiberTypeId] ON [net_FiberParams] ([FiberTypeId]);
CREATE INDEX [IX_dbo_Filters_AccountId] ON [dbo_Filters] ([AccountId]);
CREATE INDEX [IX_dbo_Otdrs_AccountId] ON [dbo_Otdrs] ([AccountId]);
CREATE INDEX [IX_dbo_UserSettings_User_UserId] ON [dbo_UserSettings] ([User_UserId]);
CREATE INDEX [IX_dbo_ReportTemplateFiles_File_Id] ON [dbo_ReportTemplateFiles] ([File_Id]);
CREATE INDEX [IX_rt_RouteTagRoutes_RouteId] ON [rt_RouteTagRoutes] ([RouteId]);
CREATE INDEX [IX_dbo_FileDefaultReportTemplates_File_Id] ON [dbo_FileDefaultReportTemplates] ([File_Id]);

-- The local user (LocalDataStore's user 11111111-1111-1111-1111-111111111111).
INSERT INTO [dbo_Users] ([UserId], [UserName]) VALUES (x'11111111111111111111111111111111', 'Local user');

-- The fibre and connectors the scheme editor and the trace simulation start from (StandardFibers.Find / StandardConnectors.Find).
-- Fibre: Corning's figures for SMF-28e+ at 1310, 1550 and 1625 nm, each over the band around it.
INSERT INTO [dbo_StandardFibers] ([Type], [Parameters]) VALUES ('Corning® SMF-28e+', '[{"WavelengthRange":{"Min":1260.0,"Max":1360.0},"Attenuation":0.34,"BackscatterCoefficient":-77.0,"RefractiveIndex":1.4676},{"WavelengthRange":{"Min":1360.0,"Max":1600.0},"Attenuation":0.195,"BackscatterCoefficient":-82.0,"RefractiveIndex":1.4682},{"WavelengthRange":{"Min":1600.0,"Max":1675.0},"Attenuation":0.215,"BackscatterCoefficient":-83.0,"RefractiveIndex":1.4686}]');
-- Connectors: single-mode angled (APC) and ultra (UPC) polish, insertion loss and return loss as in their usual specifications.
INSERT INTO [dbo_StandardConnectors] ([Type], [NumberOfOutputPorts], [Parameters]) VALUES ('APC SM', NULL, '[{"WavelengthRange":{"Min":800.0,"Max":1700.0},"ExcessLoss":0.3,"ReturnLoss":60.0}]');
INSERT INTO [dbo_StandardConnectors] ([Type], [NumberOfOutputPorts], [Parameters]) VALUES ('UPC SM', NULL, '[{"WavelengthRange":{"Min":800.0,"Max":1700.0},"ExcessLoss":0.3,"ReturnLoss":50.0}]');
