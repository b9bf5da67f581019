// Stand-in for the programmer's DUT hardware: one DUT's FPGA registers with an S25FL256S serial NOR
// flash behind them. It keeps what the driver tells it; the driver computes every result itself.
using System;
using System.Collections.Generic;
using System.Linq;
using DataIO.Viper.DriverInterface.Driver;

namespace ViperStubs
{
    public class SimulatedDut : IHardware, IDut, IDutData
    {
        private const int CommandRegister = 0;
        private const int AddressRegister = 1;
        private const int ControlRegister = 5;
        private const int VerifyExpectedRegister = 12;
        private const int VerifyActualRegister = 13;
        private const int VerifyAddressRegister = 14;
        private const int StatusRegister = 15;
        private const int ByteCountRegister = 21;
        private const int DataReadRegister = 23;
        private const uint VerifyErrorFlag = 0x80000000;

        private readonly Dictionary<int, Register> _registers = new Dictionary<int, Register>();
        private Action<byte[], int> _pendingTransfer;

        public SimulatedDut(int id)
        {
            Id = id;
            Flash = Enumerable.Repeat((byte)0xFF, 32 * 1024 * 1024).ToArray();
        }

        public int Id { get; }

        /// <summary>
        /// The flash array, erased state 0xFF.
        /// </summary>
        public byte[] Flash { get; }

        public byte StatusRegister1 { get; set; }

        public byte ConfigurationRegister1 { get; set; }

        public byte StatusRegister2 { get; set; }

        /// <summary>
        /// The four bytes RDID answers.
        /// </summary>
        public byte[] ChipId { get; set; } = { 0x01, 0x02, 0x19, 0x4D };

        public uint LastProgramOpcode { get; private set; }

        public uint LastReadOpcode { get; private set; }

        public IRegister GetRegister(int index)
        {
            if (!_registers.TryGetValue(index, out Register register))
            {
                register = new Register(this, index);
                _registers.Add(index, register);
            }

            return register;
        }

        public void ReadFromDut(int dutId, byte[] data)
        {
            Array.Copy(Flash, (int)Value(AddressRegister), data, 0, Math.Min(data.Length, (int)Value(ByteCountRegister)));
        }

        public void WriteToDuts(int[] dutIds, byte[] data, int length)
        {
            if (dutIds.Contains(Id) && _pendingTransfer != null)
            {
                Action<byte[], int> transfer = _pendingTransfer;
                _pendingTransfer = null;
                transfer(data, Math.Min(length, (int)Value(ByteCountRegister)));
            }
        }

        private uint Value(int index)
        {
            return ((Register)GetRegister(index)).Value;
        }

        private void SetValue(int index, uint value)
        {
            ((Register)GetRegister(index)).Value = value;
        }

        private void Written(int index)
        {
            uint value = Value(index);
            if (index == ControlRegister && (value & (1u << 7)) != 0)
            {
                SetValue(StatusRegister, 0);
            }
            else if (index == CommandRegister)
            {
                Execute(value, Value(ControlRegister));
            }
        }

        private void Execute(uint command, uint control)
        {
            uint transactionType = (control >> 4) & 0x3;
            bool write = (control & 0x1) != 0;
            bool verify = (control & (1u << 6)) != 0;

            if (transactionType == 2)
            {
                switch (command)
                {
                    case 0x9F:
                        SetValue(DataReadRegister, BitConverter.ToUInt32(ChipId, 0));
                        break;
                    case 0x05:
                        SetValue(DataReadRegister, StatusRegister1);
                        break;
                    case 0x35:
                        SetValue(DataReadRegister, ConfigurationRegister1);
                        break;
                    case 0x07:
                        SetValue(DataReadRegister, StatusRegister2);
                        break;
                }
            }
            else if (transactionType == 1 && (command >> 16) == 0x01)
            {
                // The register write stores both bytes as sent, with no write-enable check and no
                // busy time, unlike a real S25FL256S, where the write-enable and busy bits of
                // Status Register 1 are read-only and the write needs write-enable first.
                StatusRegister1 = (byte)(command >> 8);
                ConfigurationRegister1 = (byte)command;
            }
            else if (transactionType == 0 && write && command == 0x60)
            {
                // Bulk erase takes effect at once and leaves StatusRegister1 as it was, whereas a
                // real chip needs write-enable first and holds the busy bit while erasing; this
                // stub never sets that bit.
                Array.Fill(Flash, (byte)0xFF);
            }
            else if (transactionType == 0 && write && (command == 0x12 || command == 0x34))
            {
                LastProgramOpcode = command;
                _pendingTransfer = Program;
            }
            else if (transactionType == 0 && !write && (command == 0x13 || command == 0x6C))
            {
                LastReadOpcode = command;
                _pendingTransfer = verify ? Verify : null;
            }
        }

        private void Program(byte[] data, int length)
        {
            int address = (int)Value(AddressRegister);
            // Programs straight on from the address for the whole length, while a real chip wraps
            // at its page boundary and needs write-enable first.
            for (int i = 0; i < length; i++)
            {
                Flash[address + i] &= data[i];
            }
        }

        private void Verify(byte[] data, int length)
        {
            int address = (int)Value(AddressRegister);
            for (int i = 0; i + 4 <= length; i += 4)
            {
                uint expected = BitConverter.ToUInt32(data, i);
                uint actual = BitConverter.ToUInt32(Flash, address + i);
                if (expected != actual)
                {
                    SetValue(StatusRegister, Value(StatusRegister) | VerifyErrorFlag);
                    SetValue(VerifyAddressRegister, (uint)(address + i) / 4);
                    SetValue(VerifyExpectedRegister, expected);
                    SetValue(VerifyActualRegister, actual);
                    return;
                }
            }
        }

        private sealed class Register : IRegister
        {
            private readonly SimulatedDut _dut;
            private readonly int _index;

            public Register(SimulatedDut dut, int index)
            {
                _dut = dut;
                _index = index;
            }

            public uint Value { get; set; }

            public uint Read()
            {
                return Value;
            }

            public void Write(uint value)
            {
                Value = value;
                _dut.Written(_index);
            }

            public void WriteBitMask(uint value, int bitPosition, int bitCount)
            {
                uint mask = ((1u << bitCount) - 1) << bitPosition;
                Write((Value & ~mask) | ((value << bitPosition) & mask));
            }
        }
    }
}
