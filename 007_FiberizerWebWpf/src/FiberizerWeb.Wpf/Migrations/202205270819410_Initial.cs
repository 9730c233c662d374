namespace FiberizerWeb.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.1-30610")]
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "dbo.dbo_Accounts",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Name = c.String(maxLength: 255),
                        CreationTime = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.dbo_UserAccounts",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        UserId = c.Guid(nullable: false),
                        AccountId = c.Guid(nullable: false),
                        AccessLevel = c.Byte(nullable: false),
                        IsActive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .ForeignKey("dbo.dbo_Users", t => t.UserId, cascadeDelete: true)
                .Index(t => t.UserId)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_Users",
                c => new
                    {
                        UserId = c.Guid(nullable: false),
                        UserName = c.String(nullable: false, maxLength: 255),
                    })
                .PrimaryKey(t => t.UserId);
            
            CreateTable(
                "dbo.dbo_Cables",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Title = c.String(nullable: false, maxLength: 255),
                        ProtoCableId = c.Guid(nullable: false),
                        Length = c.Double(nullable: false),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .ForeignKey("dbo.dbo_ProtoCables", t => t.ProtoCableId)
                .Index(t => t.ProtoCableId)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_ProtoCables",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Title = c.String(nullable: false, maxLength: 255),
                        CustomData = c.Boolean(nullable: false),
                        Description = c.String(maxLength: 128),
                        CableCode = c.String(maxLength: 255),
                        IdentifyingNumber = c.String(maxLength: 40),
                        Model = c.String(nullable: false),
                        Manufacturer = c.String(nullable: false),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.net_FiberParams",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        FiberTypeId = c.Guid(nullable: false),
                        Wavelength = c.Double(nullable: false),
                        Splice = c.Double(nullable: false),
                        FiberReflectance = c.Double(nullable: false),
                        VnaDamping = c.Double(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.net_FiberTypes", t => t.FiberTypeId, cascadeDelete: true)
                .Index(t => t.FiberTypeId);
            
            CreateTable(
                "dbo.net_FiberTypes",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        PrintableName = c.String(nullable: false, maxLength: 255),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_FileBodies",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Body = c.Binary(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.file_Files",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        FileName = c.String(maxLength: 255),
                        AccountId = c.Guid(nullable: false),
                        CreationTime = c.DateTime(nullable: false),
                        Comment = c.String(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_Relations",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Direction = c.Byte(nullable: false),
                        LeftFileId = c.Guid(nullable: false),
                        RightFileId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.LeftFileId)
                .ForeignKey("dbo.file_Files", t => t.RightFileId)
                .Index(t => t.LeftFileId)
                .Index(t => t.RightFileId);
            
            CreateTable(
                "dbo.dbo_Tags",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Title = c.String(maxLength: 255),
                        AccountId = c.Guid(nullable: false),
                        ParentTag_Id = c.Guid(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .ForeignKey("dbo.dbo_Tags", t => t.ParentTag_Id)
                .Index(t => t.AccountId)
                .Index(t => t.ParentTag_Id);
            
            CreateTable(
                "dbo.dbo_ReportTemplate",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Title = c.String(maxLength: 255),
                        AccountId = c.Guid(nullable: false),
                        DefaultType = c.Byte(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_ReportTemplateBody",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Body = c.Binary(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_ReportTemplate", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.dbo_SorEvents",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        EventType = c.Int(nullable: false),
                        Distance = c.Double(nullable: false),
                        Slope = c.Double(nullable: false),
                        SpliceLoss = c.Double(nullable: false),
                        ReflectEvtLoss = c.Double(nullable: false),
                        User = c.String(nullable: false, maxLength: 6),
                        AutoKeyEventsSor_Id = c.Guid(),
                        UserKeyEventsSor_Id = c.Guid(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_SorFiles", t => t.AutoKeyEventsSor_Id)
                .ForeignKey("dbo.file_SorFiles", t => t.UserKeyEventsSor_Id)
                .Index(t => t.AutoKeyEventsSor_Id)
                .Index(t => t.UserKeyEventsSor_Id);
            
            CreateTable(
                "dbo.rt_Routes",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 255),
                        Description = c.String(nullable: false, maxLength: 255),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_RtuRouteConnections",
                c => new
                    {
                        RtuId = c.Guid(nullable: false),
                        PortNumber = c.Int(nullable: false),
                        RouteId = c.Guid(nullable: false),
                        SubPortNumber = c.Int(),
                        IsActive = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => new { t.RtuId, t.PortNumber })
                .ForeignKey("dbo.rt_Routes", t => t.RouteId)
                .ForeignKey("dbo.dbo_Rtus", t => t.RtuId)
                .Index(t => t.RtuId)
                .Index(t => t.RouteId, unique: true, name: "IX_RtuRouteConnection_RouteId");
            
            CreateTable(
                "dbo.dbo_Rtus",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Title = c.String(maxLength: 255),
                        SerialNumber = c.String(maxLength: 255),
                        NumberOfPorts = c.Int(),
                        Enabled = c.Boolean(nullable: false),
                        AutoIp = c.String(),
                        AutoPort = c.String(maxLength: 255),
                        Model = c.String(maxLength: 255),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_RtuPorts",
                c => new
                    {
                        RtuId = c.Guid(nullable: false),
                        PortNumber = c.Int(nullable: false),
                        PortName = c.String(maxLength: 16),
                        OtherPortNumber = c.Int(nullable: false),
                        CreationTime = c.DateTime(),
                        Timestamp = c.DateTime(),
                        AccountId = c.Guid(),
                    })
                .PrimaryKey(t => new { t.RtuId, t.PortNumber })
                .ForeignKey("dbo.dbo_Rtus", t => t.RtuId, cascadeDelete: true)
                .Index(t => t.RtuId);
            
            CreateTable(
                "dbo.rt_RouteTags",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 255),
                        AccountId = c.Guid(nullable: false),
                        ParentTagId = c.Guid(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .ForeignKey("dbo.rt_RouteTags", t => t.ParentTagId)
                .Index(t => t.AccountId)
                .Index(t => t.ParentTagId);
            
            CreateTable(
                "dbo.dbo_Filters",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Title = c.String(maxLength: 255),
                        FilterData = c.String(),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_Locations",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Title = c.String(maxLength: 255),
                        Latitude = c.String(maxLength: 255),
                        Longitude = c.String(),
                        Altitude = c.String(),
                        GpslocationData = c.String(),
                        Description = c.String(),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.net_Routes",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        RouteName = c.String(nullable: false, maxLength: 255),
                        RouteData = c.String(),
                        AdditionalData = c.String(),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.net_OdfTypes",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        PrintableName = c.String(nullable: false, maxLength: 255),
                        Ports = c.Int(nullable: false),
                        DefaultData = c.String(nullable: false, maxLength: 255),
                    })
                .PrimaryKey(t => t.Id);
            
            CreateTable(
                "dbo.dbo_Otdrs",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Title = c.String(maxLength: 255),
                        SerialNumber = c.String(maxLength: 255),
                        Model = c.String(maxLength: 255),
                        Length = c.Int(),
                        Comments = c.String(maxLength: 2048),
                        Wire = c.String(maxLength: 1024),
                        CableType = c.String(maxLength: 1024),
                        Fibers = c.String(maxLength: 1024),
                        CommisioningDate = c.DateTime(),
                        CustomData = c.Boolean(nullable: false),
                        Description = c.String(),
                        Status = c.Byte(nullable: false),
                        IdentifyingNumber = c.String(maxLength: 255),
                        Diameter = c.Double(nullable: false),
                        AccountId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            CreateTable(
                "dbo.dbo_StandardConnectors",
                c => new
                    {
                        Type = c.String(nullable: false, maxLength: 50),
                        TipAngle = c.Int(),
                        Data = c.String(),
                    })
                .PrimaryKey(t => t.Type);
            
            CreateTable(
                "dbo.dbo_StandardFibers",
                c => new
                    {
                        Type = c.String(nullable: false, maxLength: 50),
                        Data = c.String(),
                    })
                .PrimaryKey(t => t.Type);
            
            CreateTable(
                "dbo.dbo_UserSettings",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        SValue = c.String(),
                        User_UserId = c.Guid(),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.dbo_Users", t => t.User_UserId)
                .Index(t => t.User_UserId);
            
            CreateTable(
                "dbo.dbo_TagFiles",
                c => new
                    {
                        Tag_Id = c.Guid(nullable: false),
                        File_Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.Tag_Id, t.File_Id })
                .ForeignKey("dbo.dbo_Tags", t => t.Tag_Id, cascadeDelete: true)
                .ForeignKey("dbo.file_Files", t => t.File_Id, cascadeDelete: true)
                .Index(t => t.Tag_Id)
                .Index(t => t.File_Id);
            
            CreateTable(
                "dbo.dbo_ReportTemplateFiles",
                c => new
                    {
                        ReportTemplate_Id = c.Guid(nullable: false),
                        File_Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.ReportTemplate_Id, t.File_Id })
                .ForeignKey("dbo.dbo_ReportTemplate", t => t.ReportTemplate_Id, cascadeDelete: true)
                .ForeignKey("dbo.file_Files", t => t.File_Id, cascadeDelete: true)
                .Index(t => t.ReportTemplate_Id)
                .Index(t => t.File_Id);
            
            CreateTable(
                "dbo.rt_RouteTagRoutes",
                c => new
                    {
                        RouteTagId = c.Guid(nullable: false),
                        RouteId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.RouteTagId, t.RouteId })
                .ForeignKey("dbo.rt_RouteTags", t => t.RouteTagId)
                .ForeignKey("dbo.rt_Routes", t => t.RouteId)
                .Index(t => t.RouteTagId)
                .Index(t => t.RouteId);
            
            CreateTable(
                "dbo.file_BidirFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.file_CableInstanceFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        ProtoCableId = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .ForeignKey("dbo.dbo_ProtoCables", t => t.ProtoCableId, cascadeDelete: true)
                .Index(t => t.Id)
                .Index(t => t.ProtoCableId);
            
            CreateTable(
                "dbo.file_CompareManyFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.file_FiberscopeFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.file_OpticalTesterFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.file_OxSchemeFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.file_ExcelFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.file_PdfFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .Index(t => t.Id);
            
            CreateTable(
                "dbo.file_SorFiles",
                c => new
                    {
                        Id = c.Guid(nullable: false),
                        Wavelength = c.Double(nullable: false),
                        Resolution = c.Double(nullable: false),
                        OtdrModel = c.String(maxLength: 255),
                        OtdrSerialNumber = c.String(maxLength: 255),
                        TotalLoss = c.Double(nullable: false),
                        HasTempErr = c.Boolean(nullable: false),
                        RouteId = c.Guid(),
                        RtuId = c.Guid(),
                        OtdrId = c.Guid(),
                        PortNumber = c.Int(),
                        IsBaseline = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.file_Files", t => t.Id)
                .ForeignKey("dbo.rt_Routes", t => t.RouteId)
                .Index(t => t.Id)
                .Index(t => t.RouteId);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.file_SorFiles", "RouteId", "dbo.rt_Routes");
            DropForeignKey("dbo.file_SorFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_PdfFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_ExcelFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_OxSchemeFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_OpticalTesterFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_FiberscopeFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_CompareManyFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_CableInstanceFiles", "ProtoCableId", "dbo.dbo_ProtoCables");
            DropForeignKey("dbo.file_CableInstanceFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_BidirFiles", "Id", "dbo.file_Files");
            DropForeignKey("dbo.rt_RouteTagRoutes", "RouteId", "dbo.rt_Routes");
            DropForeignKey("dbo.rt_RouteTagRoutes", "RouteTagId", "dbo.rt_RouteTags");
            DropForeignKey("dbo.dbo_TagFiles", "File_Id", "dbo.file_Files");
            DropForeignKey("dbo.dbo_TagFiles", "Tag_Id", "dbo.dbo_Tags");
            DropForeignKey("dbo.dbo_ReportTemplateFiles", "File_Id", "dbo.file_Files");
            DropForeignKey("dbo.dbo_ReportTemplateFiles", "ReportTemplate_Id", "dbo.dbo_ReportTemplate");
            DropForeignKey("dbo.dbo_UserSettings", "User_UserId", "dbo.dbo_Users");
            DropForeignKey("dbo.dbo_SorEvents", "UserKeyEventsSor_Id", "dbo.file_SorFiles");
            DropForeignKey("dbo.dbo_SorEvents", "AutoKeyEventsSor_Id", "dbo.file_SorFiles");
            DropForeignKey("dbo.dbo_Otdrs", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.net_Routes", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_Locations", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_Filters", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.rt_RouteTags", "ParentTagId", "dbo.rt_RouteTags");
            DropForeignKey("dbo.rt_RouteTags", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_RtuPorts", "RtuId", "dbo.dbo_Rtus");
            DropForeignKey("dbo.dbo_Rtus", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_RtuRouteConnections", "RtuId", "dbo.dbo_Rtus");
            DropForeignKey("dbo.dbo_RtuRouteConnections", "RouteId", "dbo.rt_Routes");
            DropForeignKey("dbo.rt_Routes", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_ReportTemplateBody", "Id", "dbo.dbo_ReportTemplate");
            DropForeignKey("dbo.dbo_ReportTemplate", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_Tags", "ParentTag_Id", "dbo.dbo_Tags");
            DropForeignKey("dbo.dbo_Tags", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_Relations", "RightFileId", "dbo.file_Files");
            DropForeignKey("dbo.dbo_Relations", "LeftFileId", "dbo.file_Files");
            DropForeignKey("dbo.dbo_FileBodies", "Id", "dbo.file_Files");
            DropForeignKey("dbo.file_Files", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.net_FiberTypes", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.net_FiberParams", "FiberTypeId", "dbo.net_FiberTypes");
            DropForeignKey("dbo.dbo_Cables", "ProtoCableId", "dbo.dbo_ProtoCables");
            DropForeignKey("dbo.dbo_ProtoCables", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_Cables", "AccountId", "dbo.dbo_Accounts");
            DropForeignKey("dbo.dbo_UserAccounts", "UserId", "dbo.dbo_Users");
            DropForeignKey("dbo.dbo_UserAccounts", "AccountId", "dbo.dbo_Accounts");
            DropIndex("dbo.file_SorFiles", new[] { "RouteId" });
            DropIndex("dbo.file_SorFiles", new[] { "Id" });
            DropIndex("dbo.file_PdfFiles", new[] { "Id" });
            DropIndex("dbo.file_ExcelFiles", new[] { "Id" });
            DropIndex("dbo.file_OxSchemeFiles", new[] { "Id" });
            DropIndex("dbo.file_OpticalTesterFiles", new[] { "Id" });
            DropIndex("dbo.file_FiberscopeFiles", new[] { "Id" });
            DropIndex("dbo.file_CompareManyFiles", new[] { "Id" });
            DropIndex("dbo.file_CableInstanceFiles", new[] { "ProtoCableId" });
            DropIndex("dbo.file_CableInstanceFiles", new[] { "Id" });
            DropIndex("dbo.file_BidirFiles", new[] { "Id" });
            DropIndex("dbo.rt_RouteTagRoutes", new[] { "RouteId" });
            DropIndex("dbo.rt_RouteTagRoutes", new[] { "RouteTagId" });
            DropIndex("dbo.dbo_ReportTemplateFiles", new[] { "File_Id" });
            DropIndex("dbo.dbo_ReportTemplateFiles", new[] { "ReportTemplate_Id" });
            DropIndex("dbo.dbo_TagFiles", new[] { "File_Id" });
            DropIndex("dbo.dbo_TagFiles", new[] { "Tag_Id" });
            DropIndex("dbo.dbo_UserSettings", new[] { "User_UserId" });
            DropIndex("dbo.dbo_Otdrs", new[] { "AccountId" });
            DropIndex("dbo.net_Routes", new[] { "AccountId" });
            DropIndex("dbo.dbo_Locations", new[] { "AccountId" });
            DropIndex("dbo.dbo_Filters", new[] { "AccountId" });
            DropIndex("dbo.rt_RouteTags", new[] { "ParentTagId" });
            DropIndex("dbo.rt_RouteTags", new[] { "AccountId" });
            DropIndex("dbo.dbo_RtuPorts", new[] { "RtuId" });
            DropIndex("dbo.dbo_Rtus", new[] { "AccountId" });
            DropIndex("dbo.dbo_RtuRouteConnections", "IX_RtuRouteConnection_RouteId");
            DropIndex("dbo.dbo_RtuRouteConnections", new[] { "RtuId" });
            DropIndex("dbo.rt_Routes", new[] { "AccountId" });
            DropIndex("dbo.dbo_SorEvents", new[] { "UserKeyEventsSor_Id" });
            DropIndex("dbo.dbo_SorEvents", new[] { "AutoKeyEventsSor_Id" });
            DropIndex("dbo.dbo_ReportTemplateBody", new[] { "Id" });
            DropIndex("dbo.dbo_ReportTemplate", new[] { "AccountId" });
            DropIndex("dbo.dbo_Tags", new[] { "ParentTag_Id" });
            DropIndex("dbo.dbo_Tags", new[] { "AccountId" });
            DropIndex("dbo.dbo_Relations", new[] { "RightFileId" });
            DropIndex("dbo.dbo_Relations", new[] { "LeftFileId" });
            DropIndex("dbo.file_Files", new[] { "AccountId" });
            DropIndex("dbo.dbo_FileBodies", new[] { "Id" });
            DropIndex("dbo.net_FiberTypes", new[] { "AccountId" });
            DropIndex("dbo.net_FiberParams", new[] { "FiberTypeId" });
            DropIndex("dbo.dbo_ProtoCables", new[] { "AccountId" });
            DropIndex("dbo.dbo_Cables", new[] { "AccountId" });
            DropIndex("dbo.dbo_Cables", new[] { "ProtoCableId" });
            DropIndex("dbo.dbo_UserAccounts", new[] { "AccountId" });
            DropIndex("dbo.dbo_UserAccounts", new[] { "UserId" });
            DropTable("dbo.file_SorFiles");
            DropTable("dbo.file_PdfFiles");
            DropTable("dbo.file_ExcelFiles");
            DropTable("dbo.file_OxSchemeFiles");
            DropTable("dbo.file_OpticalTesterFiles");
            DropTable("dbo.file_FiberscopeFiles");
            DropTable("dbo.file_CompareManyFiles");
            DropTable("dbo.file_CableInstanceFiles");
            DropTable("dbo.file_BidirFiles");
            DropTable("dbo.rt_RouteTagRoutes");
            DropTable("dbo.dbo_ReportTemplateFiles");
            DropTable("dbo.dbo_TagFiles");
            DropTable("dbo.dbo_UserSettings");
            DropTable("dbo.dbo_StandardFibers");
            DropTable("dbo.dbo_StandardConnectors");
            DropTable("dbo.dbo_Otdrs");
            DropTable("dbo.net_OdfTypes");
            DropTable("dbo.net_Routes");
            DropTable("dbo.dbo_Locations");
            DropTable("dbo.dbo_Filters");
            DropTable("dbo.rt_RouteTags");
            DropTable("dbo.dbo_RtuPorts");
            DropTable("dbo.dbo_Rtus");
            DropTable("dbo.dbo_RtuRouteConnections");
            DropTable("dbo.rt_Routes");
            DropTable("dbo.dbo_SorEvents");
            DropTable("dbo.dbo_ReportTemplateBody");
            DropTable("dbo.dbo_ReportTemplate");
            DropTable("dbo.dbo_Tags");
            DropTable("dbo.dbo_Relations");
            DropTable("dbo.file_Files");
            DropTable("dbo.dbo_FileBodies");
            DropTable("dbo.net_FiberTypes");
            DropTable("dbo.net_FiberParams");
            DropTable("dbo.dbo_ProtoCables");
            DropTable("dbo.dbo_Cables");
            DropTable("dbo.dbo_Users");
            DropTable("dbo.dbo_UserAccounts");
            DropTable("dbo.dbo_Accounts");
        }
    }
}
