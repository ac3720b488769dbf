CREATE TABLE IF NOT EXISTS [TblCustomers] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE IF NOT EXISTS [TblExperts] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE IF NOT EXISTS [TblCusFolder] (
    [ID] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CusId] int NULL REFERENCES [TblCustomers] ([ID]),
    [Type] int NULL,
    [FollowCode] nvarchar NULL,
    [RegDate] datetime NULL,
    [DoneDate] datetime NULL,
    [IsDone] bit NULL,
    [ExpertType] nvarchar NULL,
    [Description] nvarchar NULL,
    [ExpertId] int NULL REFERENCES [TblExperts] ([ID]),
    [ExpDescription] nvarchar NULL
);

CREATE TABLE IF NOT EXISTS [aspnet_PersonalizationPerUser] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [PathId] uniqueidentifier NULL,
    [UserId] uniqueidentifier NULL,
    [PageSettings] image NOT NULL,
    [LastUpdatedDate] datetime NOT NULL
);
