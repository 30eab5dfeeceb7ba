namespace Decoders.Windows.Format.CodecWrapper.Gpu
{
   /// <summary>
   /// Перечисление, описывающее производителей GPU
   /// </summary>
   enum GpuVendors
   {
      /// <summary>
      /// Zero is the default value of an unset field.
      /// </summary>
      Unknown = 0,
      // через PCI IDs 
      /// <summary>
      /// Nvidia
      /// </summary>
      Nvidia = 0x10de,
      /// <summary>
      /// AMD
      /// </summary>
      Amd = 0x1002,
      /// <summary>
      /// S3 Graphics
      /// </summary>
      S3Graphics = 0x5353,
      /// <summary>
      /// Intel
      /// </summary>
      Intel = 0x8086
   }

   // Платформонезависимые перечисления типов GPU и их вендоров.
   // Порядок - начиная от простых реализаций к более сложным (развёрнутым)
   /// <summary>
   /// Типы GPU
   /// </summary>
   enum GpuVideoDecoderTypes
   {
      /// <summary>
      /// Each vendor has its own block of values: 0x1xxx AMD, 0x2xxx Nvidia, 0x3xxx Intel, 0x4xxx
      /// S3.
      /// </summary>
      Unknown = 0,
      NoEngine = 1,
      // AMD-specific
      Uvd = 0x1001,
      Uvd2 = 0x1002,
      Uvd3 = 0x1003,
      Uvd4 = 0x1004,
      Uvd5 = 0x1005,
      Uvd6 = 0x1006,
      // Nvidia-specific
      PureVideoGen2 = 0x2001,
      PureVideoGen3 = 0x2002,
      /// <summary>
      /// 0x2012 is above PureVideoGen8 (0x2007), so a numeric comparison ranks it above every other
      /// Nvidia generation.
      /// </summary>
      PureVideoGen3Plus = 0x2012,
      PureVideoGen4 = 0x2003,
      PureVideoGen5 = 0x2004,
      PureVideoGen6 = 0x2005,
      PureVideoGen7 = 0x2006,
      PureVideoGen8 = 0x2007,
      // Intel-specific
      IntelClearVideo = 0x3001,
      IntelQuickSync = 0x3003,
      IntelQuickSync2 = 0x3004,
      IntelQuickSync3 = 0x3005,
      // S3 Graphics-specific
      S3Chromotion = 0x4001,
   }
}
