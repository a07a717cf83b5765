/*
 * Reassembles binary replies from the instrument by reading one byte at a time through a state
 * machine. It skips to '#', takes one type byte and one length byte, collects that many payload
 * bytes, then consumes one more byte as the end of the message. Each ReceiveMessage call restarts
 * from the start state and blocks on ReadByte, so a port timeout surfaces as TimeoutException and
 * any partly read message is dropped. CapturePdmData creates one parser and calls it repeatedly on
 * the same port.
 */
using System;
using System.Collections.Generic;

using System.Collections;   //for arraylist

using System.IO.Ports;


namespace DCC1448ControlInterface
{
    public class SerialPortParser
    {
        private enum ParserState
        {
            WAITING_FOR_START_OF_MESSAGE_SYMBOL,
            WAITING_FOR_MESSAGE_TYPE,
            WAITING_FOR_NUM_PAYLOAD_BYTES,
            RECEVING_PAYLOAD,
            WAITING_FOR_END_OF_MESSAGE_SYMBOL,
            MESSAGE_RECEIVED,
        }

        ParserState _parserState;
        byte[] _receiveBuffer;
        SerialPort _serialPort;


        public SerialPortParser(SerialPort instrumentSerialPort)
        {
            _serialPort = instrumentSerialPort;

            _parserState = ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL;

            // Only element 0 is used, and it holds the byte just read.
            _receiveBuffer = new byte[10];
        }

        public Dcc1448Message ReceiveMessage()
        {
            ArrayList dataList = new ArrayList();
            Dcc1448Message rv = new Dcc1448Message();
            int numPayloadBytes = 0;
            int numPayloadBytesReceived = 0;

            // Resetting here means a call that threw partway through does not leave the next call
            // mid-message.
            _parserState = ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL;

            while (_parserState != ParserState.MESSAGE_RECEIVED)
            {
                _receiveBuffer[0] = (byte)_serialPort.ReadByte();

                switch (_parserState)
                {
                    case ParserState.WAITING_FOR_START_OF_MESSAGE_SYMBOL:
                        // Bytes before '#' are skipped, which resynchronises the parser after
                        // noise or leftover bytes.
                        if (_receiveBuffer[0] == (byte)'#')
                        {
                            _parserState = ParserState.WAITING_FOR_MESSAGE_TYPE;
                        }
                        break;

                    case ParserState.WAITING_FOR_MESSAGE_TYPE:
                        // A byte of 35 here yields MSG_EVENT_CAPTURE_DONE.
                        rv.MessageNumber = (MessageNumberEnum)_receiveBuffer[0];
                        _parserState = ParserState.WAITING_FOR_NUM_PAYLOAD_BYTES;
                        break;

                    case ParserState.WAITING_FOR_NUM_PAYLOAD_BYTES:
                        // The length is a raw byte, so a payload holds 0 to 255 bytes. A '#' or
                        // ':' inside the payload is taken as data because bytes are counted, not
                        // scanned for.
                        numPayloadBytes = _receiveBuffer[0];
                        _parserState = ParserState.RECEVING_PAYLOAD;
                        break;
                    case ParserState.RECEVING_PAYLOAD:
                        if (numPayloadBytesReceived < numPayloadBytes)
                        {
                            dataList.Add(_receiveBuffer[0]);
                            numPayloadBytesReceived++;
                        }
                        else
                        {
                            // Reached on the byte after the last payload byte, because the count
                            // only climbs to numPayloadBytes; that byte ends the message whatever
                            // its value. For example, '#', 37, 3, AA, BB, CC, ':' yields message
                            // 37 with payload {AA, BB, CC}.
                            if (numPayloadBytesReceived == numPayloadBytes)
                            {
                                rv.PayloadBytes = new byte[dataList.Count];
                                dataList.CopyTo(rv.PayloadBytes);
                                numPayloadBytesReceived = 0;
                                _parserState = ParserState.MESSAGE_RECEIVED;
                            }

                            //this might not be part of the standard 
                            //but this more correctly covers the scenario
                            //in which data is lost and we're not sure
                            //that all of the bytes that we think made up the
                            //payload actually were payload bytes
                            if (_receiveBuffer[0] == (byte)':')
                            {
                                _parserState = ParserState.MESSAGE_RECEIVED;
                            }
                        }
                        break;

                    case ParserState.WAITING_FOR_END_OF_MESSAGE_SYMBOL:
                        if (_receiveBuffer[0] == (byte)':')
                        {
                            _parserState = ParserState.MESSAGE_RECEIVED;
                        }
                        break;
                }
            }

            return rv;
        }
    }
}
