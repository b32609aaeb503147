#!/usr/bin/env bash
# Starts the loopback hosts that the tests use (filled in by the IMAP work).
exit 0
