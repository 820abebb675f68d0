namespace Dia2Lib {
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    
    [TypeIdentifier("106173a0-0173-4e5c-84e7-e915422be997", "Dia2Lib.CV_CPU_TYPE_e")]
    public enum CV_CPU_TYPE_e
    {
        
        /// <summary>
        /// CV_CFL_8080->Dia2Lib.CV_CFL_8080 (0x0).
        /// </summary>
        CV_CFL_8080 = 0,
        
        /// <summary>
        /// CV_CFL_8086->Dia2Lib.CV_CFL_8086 (0x1).
        /// </summary>
        CV_CFL_8086 = 1,
        
        /// <summary>
        /// CV_CFL_80286->Dia2Lib.CV_CFL_80286 (0x2).
        /// </summary>
        CV_CFL_80286 = 2,
        
        /// <summary>
        /// CV_CFL_80386->Dia2Lib.CV_CFL_80386 (0x3).
        /// </summary>
        CV_CFL_80386 = 3,
        
        /// <summary>
        /// CV_CFL_80486->Dia2Lib.CV_CFL_80486 (0x4).
        /// </summary>
        CV_CFL_80486 = 4,
        
        /// <summary>
        /// CV_CFL_PENTIUM->Dia2Lib.CV_CFL_PENTIUM (0x5).
        /// </summary>
        CV_CFL_PENTIUM = 5,
        
        /// <summary>
        /// CV_CFL_PENTIUMII->Dia2Lib.CV_CFL_PENTIUMII (0x6).
        /// </summary>
        CV_CFL_PENTIUMII = 6,
        
        /// <summary>
        /// CV_CFL_PENTIUMPRO->Dia2Lib.CV_CFL_PENTIUMPRO (0x6).
        /// </summary>
        CV_CFL_PENTIUMPRO = 6,
        
        /// <summary>
        /// CV_CFL_PENTIUMIII->Dia2Lib.CV_CFL_PENTIUMIII (0x7).
        /// </summary>
        CV_CFL_PENTIUMIII = 7,
        
        /// <summary>
        /// CV_CFL_MIPS->Dia2Lib.CV_CFL_MIPS (0x10).
        /// </summary>
        CV_CFL_MIPS = 16,
        
        /// <summary>
        /// CV_CFL_MIPSR4000->Dia2Lib.CV_CFL_MIPSR4000 (0x10).
        /// </summary>
        CV_CFL_MIPSR4000 = 16,
        
        /// <summary>
        /// CV_CFL_MIPS16->Dia2Lib.CV_CFL_MIPS16 (0x11).
        /// </summary>
        CV_CFL_MIPS16 = 17,
        
        /// <summary>
        /// CV_CFL_MIPS32->Dia2Lib.CV_CFL_MIPS32 (0x12).
        /// </summary>
        CV_CFL_MIPS32 = 18,
        
        /// <summary>
        /// CV_CFL_MIPS64->Dia2Lib.CV_CFL_MIPS64 (0x13).
        /// </summary>
        CV_CFL_MIPS64 = 19,
        
        /// <summary>
        /// CV_CFL_MIPSI->Dia2Lib.CV_CFL_MIPSI (0x14).
        /// </summary>
        CV_CFL_MIPSI = 20,
        
        /// <summary>
        /// CV_CFL_MIPSII->Dia2Lib.CV_CFL_MIPSII (0x15).
        /// </summary>
        CV_CFL_MIPSII = 21,
        
        /// <summary>
        /// CV_CFL_MIPSIII->Dia2Lib.CV_CFL_MIPSIII (0x16).
        /// </summary>
        CV_CFL_MIPSIII = 22,
        
        /// <summary>
        /// CV_CFL_MIPSIV->Dia2Lib.CV_CFL_MIPSIV (0x17).
        /// </summary>
        CV_CFL_MIPSIV = 23,
        
        /// <summary>
        /// CV_CFL_MIPSV->Dia2Lib.CV_CFL_MIPSV (0x18).
        /// </summary>
        CV_CFL_MIPSV = 24,
        
        /// <summary>
        /// CV_CFL_M68000->Dia2Lib.CV_CFL_M68000 (0x20).
        /// </summary>
        CV_CFL_M68000 = 32,
        
        /// <summary>
        /// CV_CFL_M68010->Dia2Lib.CV_CFL_M68010 (0x21).
        /// </summary>
        CV_CFL_M68010 = 33,
        
        /// <summary>
        /// CV_CFL_M68020->Dia2Lib.CV_CFL_M68020 (0x22).
        /// </summary>
        CV_CFL_M68020 = 34,
        
        /// <summary>
        /// CV_CFL_M68030->Dia2Lib.CV_CFL_M68030 (0x23).
        /// </summary>
        CV_CFL_M68030 = 35,
        
        /// <summary>
        /// CV_CFL_M68040->Dia2Lib.CV_CFL_M68040 (0x24).
        /// </summary>
        CV_CFL_M68040 = 36,
        
        /// <summary>
        /// CV_CFL_ALPHA->Dia2Lib.CV_CFL_ALPHA (0x30).
        /// </summary>
        CV_CFL_ALPHA = 48,
        
        /// <summary>
        /// CV_CFL_ALPHA_21064->Dia2Lib.CV_CFL_ALPHA_21064 (0x30).
        /// </summary>
        CV_CFL_ALPHA_21064 = 48,
        
        /// <summary>
        /// CV_CFL_ALPHA_21164->Dia2Lib.CV_CFL_ALPHA_21164 (0x31).
        /// </summary>
        CV_CFL_ALPHA_21164 = 49,
        
        /// <summary>
        /// CV_CFL_ALPHA_21164A->Dia2Lib.CV_CFL_ALPHA_21164A (0x32).
        /// </summary>
        CV_CFL_ALPHA_21164A = 50,
        
        /// <summary>
        /// CV_CFL_ALPHA_21264->Dia2Lib.CV_CFL_ALPHA_21264 (0x33).
        /// </summary>
        CV_CFL_ALPHA_21264 = 51,
        
        /// <summary>
        /// CV_CFL_ALPHA_21364->Dia2Lib.CV_CFL_ALPHA_21364 (0x34).
        /// </summary>
        CV_CFL_ALPHA_21364 = 52,
        
        /// <summary>
        /// CV_CFL_PPC601->Dia2Lib.CV_CFL_PPC601 (0x40).
        /// </summary>
        CV_CFL_PPC601 = 64,
        
        /// <summary>
        /// CV_CFL_PPC603->Dia2Lib.CV_CFL_PPC603 (0x41).
        /// </summary>
        CV_CFL_PPC603 = 65,
        
        /// <summary>
        /// CV_CFL_PPC604->Dia2Lib.CV_CFL_PPC604 (0x42).
        /// </summary>
        CV_CFL_PPC604 = 66,
        
        /// <summary>
        /// CV_CFL_PPC620->Dia2Lib.CV_CFL_PPC620 (0x43).
        /// </summary>
        CV_CFL_PPC620 = 67,
        
        /// <summary>
        /// CV_CFL_PPCFP->Dia2Lib.CV_CFL_PPCFP (0x44).
        /// </summary>
        CV_CFL_PPCFP = 68,
        
        /// <summary>
        /// CV_CFL_PPCBE->Dia2Lib.CV_CFL_PPCBE (0x45).
        /// </summary>
        CV_CFL_PPCBE = 69,
        
        /// <summary>
        /// CV_CFL_SH3->Dia2Lib.CV_CFL_SH3 (0x50).
        /// </summary>
        CV_CFL_SH3 = 80,
        
        /// <summary>
        /// CV_CFL_SH3E->Dia2Lib.CV_CFL_SH3E (0x51).
        /// </summary>
        CV_CFL_SH3E = 81,
        
        /// <summary>
        /// CV_CFL_SH3DSP->Dia2Lib.CV_CFL_SH3DSP (0x52).
        /// </summary>
        CV_CFL_SH3DSP = 82,
        
        /// <summary>
        /// CV_CFL_SH4->Dia2Lib.CV_CFL_SH4 (0x53).
        /// </summary>
        CV_CFL_SH4 = 83,
        
        /// <summary>
        /// CV_CFL_SHMEDIA->Dia2Lib.CV_CFL_SHMEDIA (0x54).
        /// </summary>
        CV_CFL_SHMEDIA = 84,
        
        /// <summary>
        /// CV_CFL_ARM3->Dia2Lib.CV_CFL_ARM3 (0x60).
        /// </summary>
        CV_CFL_ARM3 = 96,
        
        /// <summary>
        /// CV_CFL_ARM4->Dia2Lib.CV_CFL_ARM4 (0x61).
        /// </summary>
        CV_CFL_ARM4 = 97,
        
        /// <summary>
        /// CV_CFL_ARM4T->Dia2Lib.CV_CFL_ARM4T (0x62).
        /// </summary>
        CV_CFL_ARM4T = 98,
        
        /// <summary>
        /// CV_CFL_ARM5->Dia2Lib.CV_CFL_ARM5 (0x63).
        /// </summary>
        CV_CFL_ARM5 = 99,
        
        /// <summary>
        /// CV_CFL_ARM5T->Dia2Lib.CV_CFL_ARM5T (0x64).
        /// </summary>
        CV_CFL_ARM5T = 100,
        
        /// <summary>
        /// CV_CFL_ARM6->Dia2Lib.CV_CFL_ARM6 (0x65).
        /// </summary>
        CV_CFL_ARM6 = 101,
        
        /// <summary>
        /// CV_CFL_ARM_XMAC->Dia2Lib.CV_CFL_ARM_XMAC (0x66).
        /// </summary>
        CV_CFL_ARM_XMAC = 102,
        
        /// <summary>
        /// CV_CFL_ARM_WMMX->Dia2Lib.CV_CFL_ARM_WMMX (0x67).
        /// </summary>
        CV_CFL_ARM_WMMX = 103,
        
        /// <summary>
        /// CV_CFL_ARM7->Dia2Lib.CV_CFL_ARM7 (0x68).
        /// </summary>
        CV_CFL_ARM7 = 104,
        
        /// <summary>
        /// CV_CFL_OMNI->Dia2Lib.CV_CFL_OMNI (0x70).
        /// </summary>
        CV_CFL_OMNI = 112,
        
        /// <summary>
        /// CV_CFL_IA64->Dia2Lib.CV_CFL_IA64 (0x80).
        /// </summary>
        CV_CFL_IA64 = 128,
        
        /// <summary>
        /// CV_CFL_IA64_1->Dia2Lib.CV_CFL_IA64_1 (0x80).
        /// </summary>
        CV_CFL_IA64_1 = 128,
        
        /// <summary>
        /// CV_CFL_IA64_2->Dia2Lib.CV_CFL_IA64_2 (0x81).
        /// </summary>
        CV_CFL_IA64_2 = 129,
        
        /// <summary>
        /// CV_CFL_CEE->Dia2Lib.CV_CFL_CEE (0x90).
        /// </summary>
        CV_CFL_CEE = 144,
        
        /// <summary>
        /// CV_CFL_AM33->Dia2Lib.CV_CFL_AM33 (0xa0).
        /// </summary>
        CV_CFL_AM33 = 160,
        
        /// <summary>
        /// CV_CFL_M32R->Dia2Lib.CV_CFL_M32R (0xb0).
        /// </summary>
        CV_CFL_M32R = 176,
        
        /// <summary>
        /// CV_CFL_TRICORE->Dia2Lib.CV_CFL_TRICORE (0xc0).
        /// </summary>
        CV_CFL_TRICORE = 192,
        
        /// <summary>
        /// CV_CFL_X64->Dia2Lib.CV_CFL_X64 (0xd0).
        /// </summary>
        CV_CFL_X64 = 208,
        
        /// <summary>
        /// CV_CFL_AMD64->Dia2Lib.CV_CFL_AMD64 (0xd0).
        /// </summary>
        CV_CFL_AMD64 = 208,
        
        /// <summary>
        /// CV_CFL_EBC->Dia2Lib.CV_CFL_EBC (0xe0).
        /// </summary>
        CV_CFL_EBC = 224,
        
        /// <summary>
        /// CV_CFL_THUMB->Dia2Lib.CV_CFL_THUMB (0xf0).
        /// </summary>
        CV_CFL_THUMB = 240,
        
        /// <summary>
        /// CV_CFL_ARMNT->Dia2Lib.CV_CFL_ARMNT (0xf4).
        /// </summary>
        CV_CFL_ARMNT = 244,

        /// <summary>
        /// CV_CFL_ARM64->Dia2Lib.CV_CFL_ARM64 (0xf6).
        /// </summary>
        CV_CFL_ARM64 = 246,

        /// <summary>
        /// CV_CFL_D3D11_SHADER->Dia2Lib.CV_CFL_D3D11_SHADER (0x100).
        /// </summary>
        CV_CFL_D3D11_SHADER = 256,
    }

    /// <summary>
    /// IDiaEnumSourceFiles
    /// </summary>
    [ComImport()]
    [Guid("10F3DBD9-664F-4469-B808-9471C7A50538")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Reflection.DefaultMember("Item")]
    [TypeIdentifier()]
    public interface IDiaEnumSourceFiles
    {
        
        /// <summary>
        /// GetEnumerator(MSOnly) ->System.Collections.IEnumerator
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, " +
            "CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a" +
            "3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
        
        [SpecialName]
        void _VtblGap1_1();

        /// <summary>
        /// Item(uint) ->Dia2Lib.IDiaSourceFile
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IDiaSourceFile Item([In()] uint index);
    }

    /// <summary>
    /// IDiaEnumSymbols
    /// </summary>
    [ComImport()]
    [Guid("CAB72C48-443B-48F5-9B0B-42F0820AB29A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Reflection.DefaultMember("Item")]
    [TypeIdentifier()]
    public interface IDiaEnumSymbols
    {
        
        /// <summary>
        /// GetEnumerator(MSOnly) ->System.Collections.IEnumerator
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, " +
            "CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a" +
            "3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
        
        [SpecialName]
        void _VtblGap1_1();

        /// <summary>
        /// Item(uint) ->Dia2Lib.IDiaSymbol
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IDiaSymbol Item([In()] uint index);
    }
    
    /// <summary>
    /// IDiaEnumTables
    /// </summary>
    [ComImport()]
    [Guid("C65C2B0A-1150-4D7A-AFCC-E05BF3DEE81E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Reflection.DefaultMember("Item")]
    [TypeIdentifier()]
    public interface IDiaEnumTables
    {
        
        /// <summary>
        /// GetEnumerator(MSOnly) ->System.Collections.IEnumerator
        /// </summary>
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, " +
            "CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a" +
            "3a")]
        [MethodImpl(MethodImplOptions.InternalCall)]
        System.Collections.IEnumerator GetEnumerator();
        
        [SpecialName]
        void _VtblGap1_1();

        /// <summary>
        /// Item(object) ->Dia2Lib.IDiaTable
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IDiaTable Item([In()] [MarshalAs(UnmanagedType.Struct)] object index);
    }
    
    /// <summary>
    /// IDiaSession
    /// </summary>
    [ComImport()]
    [Guid("6FC5D63F-011E-40C2-8DD2-E6486E9D6B68")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier()]
    public interface IDiaSession
    {
        
        [SpecialName]
        void _VtblGap1_2();
        
        /// <summary>
        /// get_globalScope() ->Dia2Lib.IDiaSymbol
        /// </summary>
        [DispId(2)]
        IDiaSymbol globalScope
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// getEnumTables(out System.__ComObject) -> void
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void getEnumTables([MarshalAs(UnmanagedType.Interface)] out IDiaEnumTables ppEnumTables);
        
        [SpecialName]
        void _VtblGap2_14();
        
        /// <summary>
        /// findFile(Dia2Lib.IDiaSymbol pCompiland, string name, uint compareFlags, out System.__ComObject) -> void
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void findFile([In()] [MarshalAs(UnmanagedType.Interface)] IDiaSymbol pCompiland, [In()] [MarshalAs(UnmanagedType.LPWStr)] string name, [In()] uint compareFlags, [MarshalAs(UnmanagedType.Interface)] out IDiaEnumSourceFiles ppResult);
    }

    /// <summary>
    /// IDiaSourceFile
    /// </summary>
    [ComImport()]
    [Guid("A2EF5353-F5A8-4EB3-90D2-CB526ACB3CDD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier()]
    public interface IDiaSourceFile
    {
        
        [SpecialName]
        void _VtblGap1_1();
        
        /// <summary>
        /// get_fileName(out string) -> void
        /// </summary>
        [DispId(3)]
        string fileName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// get_checksumType(out uint) -> void
        /// </summary>
        [DispId(4)]
        uint checksumType
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [SpecialName]
        void _VtblGap2_1();
        
        /// <summary>
        /// get_checksum(uint, out uint, out byte) -> void
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        void get_checksum([In()] uint cbData, out uint pcbData, out byte pbData);
    }

    /// <summary>
    /// IDiaSymbol
    /// </summary>
    [ComImport()]
    [Guid("CB787B2F-BD6C-4635-BA52-933126BD2DCD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier()]
    public interface IDiaSymbol
    {
    }

    /// <summary>
    /// IDiaTable
    /// </summary>
    [ComImport()]
    [Guid("4A59FB77-ABAC-469B-A30B-9ECC85BFEF14")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [TypeIdentifier()]
    public interface IDiaTable
    {
    }
}
