namespace qSpiApi
{
    /// <summary>
    /// Each FPGA algo implementation (legacy, viper, vector processor, etc.) will use various
    /// methods to talk to the SPI Flash devices, but the SPI API stays the same for these folks.
    /// This is the API interface that each application thusly needs to implement to talk to any
    /// brand of SPI Flash to perform operations. During normal operation algos shouldn't know
    /// which implementation is being used to talk to the hardware. This allows us to run a
    /// particular algo in some sort of simulation mode or direct FPGA mode to help with
    /// debugging. This also allows us to migrate forward to some other technology without
    /// changing any algos.
    /// 
    /// Each generation of the software will have its own copy of this class and its own method of
    /// interacting with the FPGA.
    /// </summary>
    /// <remarks>
    /// The FPGA is very likely to operate in multiples of 16 bits. In the event that the hardware
    /// or FPGA can not work with N*16bits, then we will perform additional operations to back fill
    /// any extra bits to make it an even 16-bits. There are no restrictions to the number of bits
    /// that can be transferred by system software.
    /// </remarks>
    public interface ISpiApi
    {
        #region Communication Path Methods

        /// <summary>
        /// Resets the SM to a known IDLE state, waiting for a command. "No Response"
        /// IP configured to 2.5MHz for spi protocol mode 3 (i.e. CPOL=1 anad CPHA=1)
        /// </summary>
        void ResetCommandInterface();

        /// <summary>
        /// Assuming the SM is in a proper state and ready for the command, SendCommand()
        /// will send the command out (assuming no Response = immediate completion).
        /// No response -- This is the flow for CE, I/O speed, I/O width, I/O mode, No Response
        /// Build indicates: this will execute a command that has no response and returns immediately.
        /// </summary>
        /// <param name="command">
        /// The fields in particular that the caller should be concerned with are:
        ///     - OpCode
        /// </param>
        /// <param name="expectedResponse">The type of response either 1,2,3 bytes or no response.</param>
        /// <param name="allowTimeout">
        /// If false, then the method will throw an exception if a timeout occurs.
        /// If true, the method will ignore timeouts. Timeouts sometimes occur during core remapping operations,
        /// or during other operations when a command error is not yet known. Once the response is read from the
        /// device, the caller will be able to determine if anything timed out and can respond appropriately.
        /// </param>
        /// <returns>The SPI API Response.</returns>
        apiResponseDetails SendCommand(SQspiCommandParameters command, spiApiResponseType expectedResponse, bool allowTimeout = false);

        /// <summary>
        /// Assuming the SM is in a proper state and ready for the command, SendCommand()
        /// will send the command out (assuming no Response = immediate completion).
        /// No response -- This is the flow for CE, I/O speed, I/O width, I/O mode, No Response
        /// Build indicates: this will execute a command that has no response and returns immediately.
        /// </summary>
        /// <param name="command">
        /// The fields in particular that the caller should be concerned with are:
        ///     - OpCode
        /// </param>
        /// <param name="argument">The parameter for the OpCode (OpCode specific)</param>
        /// <param name="expectedResponse">The type of response either 1,2,3 bytes or no response.</param>
        /// <param name="allowTimeout">
        /// If false, then the method will throw an exception if a timeout occurs.
        /// If true, the method will ignore timeouts. Timeouts sometimes occur during core remapping operations,
        /// or during other operations when a command error is not yet known. Once the response is read from the
        /// device, the caller will be able to determine if anything timed out and can respond appropriately.
        /// </param>
        /// <returns>The SPI API Response status.</returns>
        apiResponseDetails SendCommand(SQspiCommandParameters command, uint argument, spiApiResponseType expectedResponse, bool allowTimeout = false);

        /// <summary>
        /// Reads the FPGA's busy register to determine the current state.
        /// </summary>
        /// <returns>true if the FPGA is currently busy communicating to the Dut, false if the FPGA is available for a command.</returns>
        bool FpgaIsBusy();

        /// <summary>
        /// After executing a command on the SPI Flash this will throw any necessary errors due to command or hardware (timeout, etc..)
        /// </summary>
        void ThrowError();

        #endregion

        #region Command API

        /// <summary>
        /// Execute a Chip (aka: Mass, Bulk) Erase Command. This command will engage the algorithm SM busy line,
        /// and then check the algorithm SM error status at the end of the instruction. Execute a command where
        /// there is no response from the Dut. The command is immediately " completed " once the command byte has
        /// been transmitted. Command is 1-byte, 8-bits.
        /// </summary>
        /// <param name="command">Command structure detailing what the command to be send to the device.</param>
        /// <returns>The full status of the Chip Erase operation.</returns>
        spiApiResponse ChipErase(SQspiCommandParameters command);

        /// <summary>
        /// Wait for the FPGA's operation to complete, and if it timed out through an exception.
        /// Note that if this is the method that throws an exception, then there was a timeout, and
        /// there may not be any error info to retrieve from the algo or the Dut.
        /// </summary>
        /// <param name="initTimeoutMs">The time to wait before timing out, in milliseconds.</param>
        /// <returns>True if there was a timeout, false otherwise.</returns>
        bool WaitForSmNotBusyStatus(long initTimeoutMs);

        /// <summary>
        /// This pin is controlled by the test equipment directly. In this way the algorithm can assert the SPI reset pin.
        /// Note that the FPGA has control of the Chip Select line in CPU_MODE.
        /// </summary>
        /// <param name="value">Set the reset pin, true for asserting the reset pin.</param>
        void ResetPin(bool value);

        /// <summary>
        /// Set the Pin 'X' to a value, this is used to assert or deassert the Chip Select line.
        /// </summary>
        /// <param name="value1">Set the chip select pin</param>
        /// <param name="value2">not used in this case</param>
        void ChipSelectPin(bool value1, int value2);

        /// <summary>
        /// This assigns a scope trigger pin to the ScopeSignal resource mapped in control hardware.
        /// </summary>
        /// <param name="value">True for asserting the pin high.</param>
        void ScopeSignalPin(bool value);

        /// <summary>
        /// Gets or sets the Clock Frequency at which the FPGA communicates to the DUTs.
        /// </summary>
        ClockFrequency ClockSpeed { get; set; }

        /// <summary>
        /// Gets or sets the Data bus width at which the FPGA communicates to the DUTs.
        /// </summary>
        DataBusWidth DataWidth { get; set; }

        /// <summary>
        /// Gets or sets the Data transfer mode (SDR, Dual, Quad, etc.) at which the FPGA communicates to the DUTs.
        /// </summary>
        DataXferMode DataMode { get; set; }                

        /// <summary>
        /// Exposing a "WriteData" method will cause two things to occur:
        /// 1) Locks the vector processor and the FPGA algo busy condition forcing the algorithm SM to
        /// stall, waiting for a command from the vector processor.
        /// 2) Kick off a DMA operation by copying data into the OPRAM. The vector processor (Hardware)
        /// always waits for this register to be written before issuing.
        /// Simulated:
        /// The FPGA SM is stalled, waiting for the FPGA algorithm SM to complete its task. There is
        /// no vector timing involved, only a direct command in sequence... "Command, followed by WriteData.
        /// Send this page. Give me a page. OK, bye..."
        /// </summary>
        /// <param name="command">
        /// The fields in particular that the caller should be concerned with are:        
        ///     - OpCode
        ///     - Argument
        /// </param>
        /// <param name="numberOfPages">Number of pages to write out.</param>
        /// <param name="pageLength">Number of bytes per page.</param>
        /// <param name="sliceoffset">The x,y dimensions for the target data (buffer and fImage, respectively).</param>
        /// <returns>The full status of the write, including errors or timeout.</returns>
        spiApiResponse BeginWriteData(SQspiCommandParameters command, long numberOfPages, long pageLength, long sliceoffset);

        /// <summary>
        /// Unblocks the vector processor and FPGA algo busy conditions by setting the
        /// DMA_COMPLETE bit and the Busy bit to de-assert SPI chip select and enable
        /// resume of the algorithm state machine.
        /// </summary>
        /// <param name="timeout">The maximum time to wait for the command to complete execution.</param>
        /// <returns>The API response information.</returns>
        spiApiResponse EndWriteData(long timeout);
        
        /// <summary>
        /// Set the FPGA hardware to get ready for read data.
        /// </summary>        
        /// <param name="pageSize">The number of bytes that are expected.</param>
        /// <param name="sliceSizeBytes">slice size in bytes which will be transferred.</param>
        /// <param name="startSliceIndex">slice index with the first slice transferred after this start slice.</param>
        /// <returns>True if the hardware configuration has been setup successfully.</returns>
        bool ReadDataSetup(long pageSize, long sliceSizeBytes, long startSliceIndex);

        /// <summary>
        /// Non routine read data that responds to everything as Single transfer, Serial speed (CPU Mode),
        /// and 32-bit memory size. It assumes that the memory contents already has an appropriate
        /// command to stage the desired data in the SPI Flash. Each CPU Read pops the next 32-bit number out.
        /// </summary>        
        /// <param name="timeout">The maximum time to wait for the command to complete execution.</param>
        /// <returns>The response of read data.</returns>
        spiApiResponse EndReadData(long timeout);

        /// <summary>
        /// This handles all read commands that use a dummy byte in between the address and the data.
        /// At minimum these take 16 cycles. Also handles high-speed mode (which is where the dummy
        /// byte comes in).
        /// </summary>
        /// <param name="command">The command to be sent to the device.</param>
        /// <param name="memoryOffSet">Start address of the one block, where the reading needs to be set.</param>
        /// <param name="numberOfSlices">Total number of bytes in one blocks.</param>
        /// <param name="pageSize">Number of bytes in one page.</param>
        /// <param name="data">The output buffer.</param>
        /// <param name="timeoutMs">The maximum time (in ms) to wait for the command to complete execution.</param>
        /// <returns>The response from the operation.</returns>
        spiApiResponse ReadData(SQspiCommandParameters command, uint memoryOffSet, uint numberOfSlices, uint pageSize, byte[] data, uint timeoutMs);

        /// <summary>
        /// This API allows sending a general operation to the device on the hardware. This API  allows
        /// for non-page related read operation.. This is used for device specific commands that are not
        /// included in most of the general NOR flash operating commands for programming, reading, erasing, etc.. 
        /// Examples: IS25LP reading the chip ID: output 9Fh, Read Data, if memory type IS25LP.
        /// Input goes to a RAM (multiple bytes), not a FIFO, thus it's a lower bandwidth.
        /// </summary>
        /// <param name="numberOfPages">Number of pages to read off the SPI Flash.</param>
        /// <param name="pageLength">Number of bytes per page.</param>
        /// <param name="data">The buffer for the data read from the device.</param>
        /// <param name="timeoutMs">Timeout in milliseconds before the command cancels.</param>
        /// <returns>The API response details.</returns>
        spiApiResponse ReadSpecialData(long numberOfPages, long pageLength, byte[] data, long timeoutMs);

        /// <summary>
        /// Exposing "VerifyData" will cause the following things to occur:
        /// 1) Locks the vector processor and the FPGA algo busy condition forcing the algorithm SM to
        /// stall, waiting for a command from the vector processor.
        /// 2) Kick off a VERIFY operation by copying data into the OPRAM. The vector processor (Hardware)
        ///  always waits for this register to be written before issuing the VERIFYING operation.
        /// Simulated: 
        /// The FPGA SM is stalled, waiting for the FPGA algorithm SM to complete its task. There is
        /// no vector timing involved, only a direct command in sequence... "Command, followed by VerifyData."
        /// </summary>
        /// <param name="command">The command with instruction to the SPI Flash device.</param>
        /// <param name="numberOfPages">The number of pages to verify.</param>
        /// <param name="pageLength">Number of bytes per page.</param>        
        /// <param name="sliceSizeByte">Number of byte of data which needed to be verify</param>
        /// <param name="sliceoffset">The offset in buffer where the data to verify present</param>
        /// <returns>The full status of the write, including errors or timeout.</returns>
        /// <remarks>Assuming many of the same values. We will have some parameters that change (e.g. pageSize, pointer, etc)</remarks>
        /// <remarks>Initiates the autonomous SM to handle the auto-verify.</remarks>
        spiApiResponse BeginVerifyData(SQspiCommandParameters command, long numberOfPages, long pageLength, long sliceSizeByte, long sliceoffset);

        /// <summary>
        /// Uses a command buffer in RAM to fill out the specified memory regions.
        /// Not page-based like the other write commands. These are written out
        /// in 32-bit blocks stored in the vector instructions via the vector processor API.
        /// This method should only be used for the non-routine OPRAM vector programs. The
        /// OPRAM has a specific layout that is different for both page-based and non-routine
        /// vector programs.
        /// </summary>
        /// <param name="command">
        /// The fields in particular that the caller should be concerned with are:
        ///     - OpCode
        /// </param>
        /// <param name="numberOfPages">Number of pages to verify.</param>
        /// <param name="pageLength">Number of bytes per page.</param>
        /// <param name="data">Data read from the device.</param>
        /// <param name="timeoutMs">The timeout value in milliseconds.</param>
        /// <param name="sliceSizeByte">Number of byte of data which needed to be verify</param>
        /// <param name="sliceoffset">The offset in buffer where the data to verify present</param>
        /// <returns>The response status of the write data.</returns>
        spiApiResponse VerifySpecialData(SQspiCommandParameters command, long numberOfPages, long pageLength, byte[] data, long timeoutMs, long sliceSizeByte, long sliceoffset);

        /// <summary>
        /// This API gives application programmers a way to specify practically any set of 32-bit data and
        /// control the data into the SPI Flash. Used for writing data in the OPRAM buffer.
        /// </summary>
        /// <param name="command">
        /// The fields in particular that the caller should be concerned with are:
        ///     - OpCode
        /// </param>
        /// <param name="numberOfPages">Number of pages to write the data to, on the SPI flash device.</param>
        /// <param name="pageLength">Number of bytes per page.</param>
        /// <param name="data">The data to be written.</param>
        /// <param name="timeoutMs">The timeout value in milliseconds.</param> 
        /// <returns>The response status of the write data.</returns>
        spiApiResponse WriteSpecialData(SQspiCommandParameters command, uint numberOfPages, uint pageLength, byte[] data, uint timeoutMs);

        /// <summary>
        /// Cause the FPGA to loop, waiting for the BUSY condition that will indicate that an operation is complete.
        /// </summary>
        /// <param name="timeoutMs">The max time (in milliseconds) that this will wait before aborting</param>
        /// <param name="pollingDelay">The delay (in microseconds) between each poll for BUSY.</param>
        /// <returns>Error info, if any.</returns>
        spiApiResponse PollSmForOperationCompletionCheck(long timeoutMs, int pollingDelay);

        /// <summary>
        /// Determines success or failure during a write or verify operation.
        /// </summary>
        /// <returns>Error info, if any.</returns>
        spiApiResponse CheckSmForSuccessfulCompletionOfOperation();

        #endregion

        #region Power and Voltage Methods

        /// <summary>
        /// Set the Vcc voltage level for programing the device (and measurement).
        /// </summary>
        /// <param name="vccVoltage">DUT Voltage to be set for programing</param>
        void VccPowerUp(float vccVoltage);

        /// <summary>
        /// Set the Vio voltage level for programing the device (and measurement).
        /// </summary>
        /// <param name="vioVoltage">DUT Voltage to be set for programing</param>
        void VioPowerUp(float vioVoltage);

        /// <summary>
        /// Set the Vcc voltage level to Zero Volt.
        /// </summary>
        void VccPowerDown();

        /// <summary>
        /// Set the Vio voltage level to zero Volt.
        /// </summary>
        void VioPowerDown();
        
        #endregion
    }
}
