@echo off
rem Stand-in installer served by the update-server stand-in (stubs/update/).
echo Maestro Emv Poller 1.1.0: stand-in installer, nothing to install.
pause
