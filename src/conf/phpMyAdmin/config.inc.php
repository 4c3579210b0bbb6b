<?php
// phpMyAdmin's configuration in the bundle: the MySQL server it connects to. The control panel
// writes the port MySQL listens on.
$i = 0;
$i++;
$cfg['Servers'][$i]['host'] = 'localhost';
$cfg['Servers'][$i]['port'] = '3306';
