using System.CodeDom.Compiler;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Log
{
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LogMsgSubType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Log")]
    public enum LogMsgSubType : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerReload = 197,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceStateChanged = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DriverMethodCall = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerTamperAlarm = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerTamperNorm = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerPowerNorm = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerPowerBackup = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerAccumulatorNorm = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerAccumulatorDischarged = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerPowerChannelShortCircuit = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerPowerChannelEndShortCircuit = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerHardwareFailure = 11,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointAlarm = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointBroken = 13,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointArmedGuard = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDisarmedGuard = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointBlocked = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointUnblocked = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointArmGuardDeniedAccess = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointBlockDeniedAccess = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointArmGuardDeniedSensor = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEmergencyOpened = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEmergencyEnd = 22,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEmergencyEndDeniedButton = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointPassDenied = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointKeyQuery = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEntry = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointExit = 27,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointExitByCardReceiver = 28,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointPassUnknown = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFirstPersonEntry = 30,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFirstPersonExit = 31,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFirstPersonExitByCardReceiver = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFirstPersonPassUnknown = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointSecondPersonEntry = 34,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointSecondPersonExit = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointSecondPersonExitByCardReceiver = 36,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointSecondPersonPassUnknown = 37,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointPassRefused = 38,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEnteredPinUnderCompulsion = 39,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDoorLeftOpened = 40,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDoorLongOpened = 41,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDoorLongOpenedEnd = 42,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointNotReceivedPermissionToPass = 43,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointButtonPressed = 44,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointOnGuardDelayStarted = 45,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointSirenOn = 46,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointSirenOff = 47,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointCardReaderTamperAlert = 48,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointCardReaderTamperNorm = 49,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DriverActivated = 50,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DriverDeactivated = 51,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceOnline = 52,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceOffline = 53,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointCardReaderContainerFull = 54,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEndBroken = 55,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointAlarmDelayStarted = 56,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDoorClosed = 57,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConverterNotFound = 58,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConverterNoDevicesOnCanBus = 59,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConverterOk = 60,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointArmedGuardByKey = 61,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDisarmedGuardByKey = 62,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointBlockedByKey = 63,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointUnblockedByKey = 64,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointArmGuardDeniedSensorByKey = 65,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEntryByKey = 66,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointExitByKey = 67,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointPassUnknownByKey = 68,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointPassRefusedByKey = 69,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDoorLongOpenedByKey = 70,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDoorLongOpenedEndByKey = 71,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointOnGuardDelayStartedByKey = 72,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDoorLeftOpenedByKey = 73,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointDoorClosedByKey = 74,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointKeyAppliedEntry = 75,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointKeyAppliedExit = 76,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarPassDenied = 77,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarKeyAppliedEntry= 78,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarKeyAppliedExit = 79,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarKeyQuery = 80,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarEntry = 81,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarExit= 82,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarExitByCardReceiver = 83,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarPassUnknown = 84,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarEntryByKey = 85,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarExitByKey = 86,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarPassUnknownByKey = 87,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarFirstPersonEntry = 88,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarFirstPersonExit = 89,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarFirstPersonExitByCardReceiver = 90,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarFirstPersonPassUnknown = 91,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarSecondPersonEntry = 92,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarSecondPersonExit = 93,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarSecondPersonExitByCardReceiver = 94,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarSecondPersonPassUnknown = 95,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarPassRefused = 96,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarPassRefusedByKey = 97,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateCarArrived = 98,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Fire = 99,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AttentionFireWarning = 100,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FireEquipmentFault = 101,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PenetrationAlarm = 102,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainBreak = 103,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ElecticNetworkCrash = 104,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ElectricNetworkRestored = 105,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TemperatureIncrease = 106,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NormalTemperature = 107,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InputAlarm = 108,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutputShortCurcuit = 109,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutputBreak = 110,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutputOff = 111,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutputOn = 112,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutputRestoration = 113,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutputStateChanged = 114,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceCaseOpened = 115,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceCaseClosed = 116,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VoiceNotificationOn = 117,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VoiceNotificationOff = 118,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ValveReady = 119,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ValveFault = 120,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ValveError = 121,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ValveRestoration = 122,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainParametersError = 123,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainOff = 124,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainOn = 125,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DPLS1NotConnected = 126,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DPLS2NotConnected = 127,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DPLS1ConnectionRestored = 128,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DPLS2ConnectionRestored = 129,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DPLSShortCircuit = 130,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DPLSCrash = 131,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainShortCircuit = 132,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SensorTriggered = 133,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SDUTriggered = 134,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SDUFault = 135,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectionLost = 136,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectionRestored = 137,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PumpOn = 138,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PumpOff = 139,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StartCircuitOperation = 140,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FaultFireFighting = 141,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AutomaticStartDelay = 142,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Extinguishing = 143,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EmergencyASPTStart = 144,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StartAUP = 145,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BlockStartAUP = 146,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AutomaticOn = 147,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AutomaticOff = 148,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StopAUP = 149,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AutomaticTestError = 150,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ManualTest = 151,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PowerCrash = 152,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AKBTestError = 153,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AKBDischarged = 154,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BatteryFault = 155,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RIPChargerFault = 156,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RIPOverload = 157,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RIPNotOverload = 158,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RIPChargerRestoration = 159,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PowerRestoration = 160,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BatteryRestoration = 161,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RIPOff = 162,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RIPOn = 163,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceRestart = 164,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NeedMaintenance = 165,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RS485Off = 166,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RS485Restored = 167,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainDisturbance = 168,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainRestoration = 169,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StopTrainAlarm = 170,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainDisarmed = 171,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ThermometerRestoration = 172,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlarmWaterLevelIncrease = 173,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlarmWaterLevelDecrease = 174,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WaterLevelIncrease = 175,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NormalWaterLevel = 176,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WaterLevelDecrease = 177,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SilentAlarm = 178,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DPLSRestoration = 179,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FireEquipmentNormRestoration = 180,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LowTemperature = 181,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnknownDevice = 182,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControlRestoration = 183,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainOnDelay = 184,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrainArmed = 185,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Identification = 186,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TechTrainRestoration = 187,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TechTrainDisturbance = 188,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ThermometerFault = 189,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TechTrainDisturbance2 = 190,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FailedTrainOn = 191,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InnerZoneRestored = 192,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DepartmentArmed = 193,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DepartmentDisarmed = 194,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrionRelayOn = 195,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrionRelayOff = 196,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEmegancyExitButton = 199,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEmegancyExitButtonEnd = 200,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DoorOpenDenied = 201,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DoorOpen = 202,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidDoorNumber = 203,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CommunicationModuleRestored = 204,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NewModule = 205,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoCommunicationModule = 206,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImpossibleKeyOperation = 207,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ImpossibleOpenDoor = 208,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BreathalyzerCheckSuccessful = 209,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VerificationTimeExpired = 210,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TimeIntervalProhibition = 211,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DataAuthenticationError = 212,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CardAuthorizationError = 213,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EnabledOperatorControl = 214,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DisabledOperatorControl = 215,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReaderTamperAlert = 216,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReaderTamperNorm = 217,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReaderConnectionLost = 218,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReaderConnectionRestored = 219,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        RusgardFacePhotoProcessing = 220,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BiometricDeviceConnectionLost = 221,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BiometricDeviceConnectionRestored = 222,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BiometricAutentificationError = 223,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ControllerKeyProcessingError = 224,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        BiometricVerificationError = 225,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFaceEntry = 226,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateFaceEntry = 227,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFaceExit = 228,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateFaceExit = 229,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFaceExitByCardReceiver = 230,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateFaceExitByCardReceiver = 231,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFaceEntryRefused = 232,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateFaceEntryRefused = 233,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFaceExitRefused = 234,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateFaceExitRefused = 235,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFaceExitRefusedByCardReceiver = 236,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateFaceExitRefusedByCardReceiver = 237,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointEntryDeniedNoConfirmFace = 238,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateFaceEntryDeniedNoConfirmFace = 239,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessPointFaceExitDeniedNoConfirmFace = 240,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GateFaceExitDeniedNoConfirmFace = 241,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        KeyKeeper_DoorOpenByKeyOrOperator = 242,

        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_OpenByEmployee = 243,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_DoorLeftOpen = 244,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_DoorClosedNoInfoWhoOpen = 245,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_DoorClosed = 246,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_DoorAccessDenyUnknownKey = 247,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_DoorAccessDenyNoPermission = 248,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_DoorOpenedKeyAccessDenyUnknownKey = 249,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_DoorOpenedKeyAccessDenyNoPermission = 250,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_EmployeeGaveKey = 251,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_EmployeeGaveUnknownKey = 252,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_EmployeeGaveUnknownThing = 253,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_UnknownEmployeeGaveKey = 254,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_UnknownEmployeeGaveUnknownKey = 255,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_UnknownEmployeeGaveUnknownThing = 256,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_EmployeeTakeKey = 257,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_EmployeeTakeUnknownKey = 258,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_EmployeeTakeUnknownThing = 259,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_UnknownEmployeeTakeKey = 260,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_UnknownEmployeeTakeUnknownKey = 261,
            
        [System.Runtime.Serialization.EnumMemberAttribute]
        KeyKeeper_UnknownEmployeeTakeUnknownThing = 262,
    }
}
